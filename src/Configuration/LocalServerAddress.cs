using System;
using System.Collections.Concurrent;

using Framework.Web.Types.Configuration;

namespace Hmi.Web.Configuration
{
    /// <summary>
    /// Builds absolute addresses for local services from "Web Framework" configuration and caches
    /// each result for the life of the instance.
    /// </summary>
    public class LocalServerAddress
    {
        private const string CONFIG_KEY_LOCAL_SERVER_ADDRESS = "LocalServerAddress";
        private const string DEFAULT_LOCAL_SERVER = "http://localhost/";
        private const string LOCAL_SERVER_ADDRESS_KEY = "LocalServerAddress";
        private readonly IWebConfigurationProvider _configurationProvider;

        /// <summary>
        /// Initializes a new instance of the LocalServerAddress class.
        /// </summary>
        public LocalServerAddress(IWebConfigurationProvider configurationProvider)
        {
            this._configurationProvider = configurationProvider ?? throw new ArgumentNullException(nameof(configurationProvider));
        }

        /// <summary>
        /// The cache never expires, so a configuration change made after the first lookup is not
        /// picked up by this instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, Uri> _baseAddresses = new ConcurrentDictionary<string, Uri>();

        /// <summary>
        /// Returns address of the service that is running in local context.
        /// </summary>
        /// <returns>LocalServer of this machine.</returns>
        public Uri GetAddress()
        {
            return GetCachedServiceAddress(CONFIG_KEY_LOCAL_SERVER_ADDRESS,
                () => new Uri(GetSetting("Server", LOCAL_SERVER_ADDRESS_KEY, DEFAULT_LOCAL_SERVER)));
        }

        private string GetSetting(string itemGroup, string itemKey, string defaultValue)
        {
            return ConfigurationSupport.GetConfigurationValue(this._configurationProvider, "Web Framework",
                itemGroup, itemKey,
                defaultValue);
        }

        private Uri GetCachedServiceAddress(string serviceKey, Func<Uri> getServiceAddress)
        {
            // Two threads may both compute the value. TryAdd keeps the first one stored, but each
            // thread returns its own result.
            if (!this._baseAddresses.TryGetValue(serviceKey, out var result))
            {
                result = getServiceAddress();
                _ = this._baseAddresses.TryAdd(serviceKey, result);
            }

            return result;
        }

        private static string GetServiceNameKey(string serviceName)
        {
            if (string.IsNullOrWhiteSpace(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            // "/alarms/" and "alarms" give the same key, "LocalServerAddress_alarms", so they
            // share a cache entry and a setting.
            var key = serviceName.Trim('/');
            key = $"{CONFIG_KEY_LOCAL_SERVER_ADDRESS}_{key}";

            return key;
        }

        /// <summary>
        /// Returns address of the path in local context.
        /// </summary>
        /// <param name="path">The relative path within the server.</param>
        /// <returns>LocalServer address with the path if any.</returns>
        public Uri GetAddress(string path)
        {
            // Turns null into empty text. The path replaces any path already in the base address
            // rather than being appended to it.
            path = string.IsNullOrEmpty(path) ? string.Empty : path;

            return new UriBuilder(this.GetAddress()) { Path = path }.Uri;
        }

        /// <summary>
        /// Returns the address of service with name in local context.
        /// </summary>
        /// <param name="serviceName">Name of the service to get the address of in local context.</param>
        /// <returns>Service address of the specified service.</returns>
        public Uri GetServiceAddress(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            var serviceKey = GetServiceNameKey(serviceName);

            return GetCachedServiceAddress(serviceKey, () =>
            {
                // If the service has no setting of its own, the service name itself is used as the
                // address.
                var address = GetSetting("Server", serviceKey, serviceName);

                // A rooted path such as "/alarms/" is relative to the local server; Mono on Unix
                // would otherwise take it for an absolute file URI.
                if (address.StartsWith("/", StringComparison.Ordinal) || !Uri.TryCreate(address, UriKind.Absolute, out var uri))
                {
                    if (!Uri.TryCreate(address, UriKind.Relative, out var path))
                    {
                        throw new InvalidOperationException(
                            "Cannot parse the address for the service name: " + serviceName);
                    }

                    uri = new Uri(this.GetAddress(), path);
                }

                return uri;
            });
        }

        /// <summary>
        /// Returns address of the service and path in local context.
        /// </summary>
        /// <param name="serviceName">Name of the service to get the address of in local context.</param>
        /// <param name="path">The relative path within the given service.</param>
        /// <returns>Service address with the path within the service if any.</returns>
        public Uri GetServiceAddress(string serviceName, string path)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            path = string.IsNullOrEmpty(path) ? string.Empty : path;

            var builder = new UriBuilder(this.GetServiceAddress(serviceName));

            // Joins with exactly one slash: "/svc/" plus "/x" and "/svc" plus "x" both become
            // "/svc/x".
            if (!string.IsNullOrEmpty(builder.Path) && builder.Path.EndsWith("/", StringComparison.InvariantCultureIgnoreCase) &&
                path.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
            {
                builder.Path = builder.Path.TrimEnd('/');
            }
            else if (string.IsNullOrEmpty(builder.Path))
            {
                builder.Path = string.Empty;
            }
            else if (path.Length > 0 && !builder.Path.EndsWith("/", StringComparison.InvariantCultureIgnoreCase) &&
                !path.StartsWith("/", StringComparison.InvariantCultureIgnoreCase))
            {
                builder.Path += "/";
            }

            builder.Path += path;

            return builder.Uri;
        }
    }
}
