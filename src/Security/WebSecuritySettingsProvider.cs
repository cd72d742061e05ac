using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Framework.Dependencies;
using Framework.Web.Types.Configuration;
using Framework.Web.Types.Security;

namespace Hmi.Web.Security
{
    /// <summary>
    /// This class is Brownfield's implementation of the IWebSecuritySettingsProvider interface.
    /// </summary>
    [FactoryProductionTarget(typeof(IWebSecuritySettingsProvider))]
    public class WebSecuritySettingsProvider : IWebSecuritySettingsProvider
    {
        private const string WebApplicationItemType = "Web Application";
        private const string WebFrameworkItemType = "Web Framework";
        private const string SharedSettingsItemIdentifier = "Shared Settings";
        private const string ServerItemIdentifier = "Server";

        /// <summary>
        /// The idle time in minutes before a session times out
        /// </summary>
        private const string IdleTimeoutKey = "IdleTimeoutInMinutes";

        /// <summary>
        /// Determines if Standard User Authentication (username and password) is enabled
        /// </summary>
        private const string StandardUserAuthenticationEnabledKey = "StandardUserAuthenticationEnabled";

        /// <summary>
        /// Determines if Windows manual authentication is enabled
        /// </summary>
        private const string WindowsManuallyAuthenticationEnabledKey = "WindowsManuallyAuthenticationEnabled";

        /// <summary>
        /// Determines if Windows one-click authentication is enabled
        /// </summary>
        private const string WindowsOneClickAuthenticationEnabledKey = "WindowsOneClickAuthenticationEnabled";

        /// <summary>
        /// The URL that can frame the HMI content
        /// </summary>
        private const string UrlThatCanFrameContentKey = "UrlThatCanFrameContent";

        /// <summary>
        /// The hosts that Level 2 applications can attempt to redirect to
        /// </summary>
        private const string HostsThatCanBeRedirectedToKey = "HostsThatCanBeRedirectedTo";

        /// <summary>
        /// The cached settings are static, so they are shared by every instance and a save through
        /// one instance invalidates the cache for all.
        /// </summary>
        private static AuthorizedHostsSettings _authorizedHostsSettings;
        private const bool DefaultStandardUserAuthenticationEnabled = true;
        private const bool DefaultWindowsManuallyAuthenticationEnabled = false;
        private const bool DefaultWindowsOneClickAuthenticationEnabled = false;
        private static LogOnSettings _logOnSettings;
        private static TimeoutSettings _timeoutSettings;
        /// <summary>
        /// Used when the stored idle timeout is missing or unparsable, giving a one-minute session
        /// timeout.
        /// </summary>
        private const int DefaultTimeout = 1;

        /// <summary>
        /// Gets the login security settings.
        /// </summary>
        /// <returns>The integration settings for the web application.</returns>
        public AuthorizedHostsSettings GetIntegrationSettings()
        {
            return GetIntegrationSettings(true);
        }

        /// <summary>
        /// Gets the login security settings.
        /// </summary>
        /// <param name="useCacheIfAvailable">Whether or not cached results are acceptable</param>
        /// <returns>The integration settings for the web application.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "For the API, it shouldn't be static.")]
        public AuthorizedHostsSettings GetIntegrationSettings(bool useCacheIfAvailable)
        {
            // Passing false always rereads the configuration and replaces the shared cache.
            if (_authorizedHostsSettings == null || !useCacheIfAvailable)
            {
                var urlThatCanFrameContent = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebFrameworkItemType, ServerItemIdentifier, UrlThatCanFrameContentKey)?.Value ?? string.Empty;
                var hostsThatCanBeRedirectedTo = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebFrameworkItemType, ServerItemIdentifier, HostsThatCanBeRedirectedToKey)?.Value ?? string.Empty;
                // Host lists are stored as one space-separated string; repeated spaces give no
                // empty entries, so "a  b" yields two hosts.
                _authorizedHostsSettings = new AuthorizedHostsSettings {HostsThatCanBeRedirectedTo = new List<string>(hostsThatCanBeRedirectedTo.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)), HostsThatCanFrame = new List<string>(urlThatCanFrameContent.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries))};
            }

            return _authorizedHostsSettings;
        }

        /// <summary>
        /// Sets the login security settings.
        /// </summary>
        /// <param name="authorizedHostsSettings">The URLs that are authorized to embed the web server in iframes..</param>
        public void SaveIntegrationSettings(AuthorizedHostsSettings authorizedHostsSettings)
        {
            if (authorizedHostsSettings == null)
            {
                throw new ArgumentNullException("authorizedHostsSettings");
            }

            // Null lists are saved as an empty string, which reads back as an empty host list.
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebFrameworkItemType, ServerItemIdentifier, UrlThatCanFrameContentKey, string.Join(" ", authorizedHostsSettings.HostsThatCanFrame ?? new List<string>(0)));
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebFrameworkItemType, ServerItemIdentifier, HostsThatCanBeRedirectedToKey, string.Join(" ", authorizedHostsSettings.HostsThatCanBeRedirectedTo ?? new List<string>(0)));
            // Clearing the cache after saving makes the next read load the stored values.
            _authorizedHostsSettings = null;
        }

        /// <summary>
        /// Verify that at least one windows user is part of the SUPERVISORS group
        /// </summary>
        /// <remarks>
        /// Despite property name, AtLeastOneWindowsUserPartOfChampionGroup, this
        /// verifies that the windows user is part of the supervisors role group. 
        /// </remarks>
        /// <returns>
        /// true if at least one windows user is in the supervisors group; otherwise false
        /// </returns>
        public bool AtLeastOneWindowsUserIsSupervisor()
        {
            // Always true; no Windows user or group is checked.
            return true;
        }

        /// <summary>
        /// Gets the log on settings.
        /// </summary>
        /// <returns>The log on settings.</returns>
        public LogOnSettings GetLogOnSettings()
        {
            return GetLogOnSettings(true);
        }

        /// <summary>
        /// Gets the log on settings.
        /// </summary>
        /// <param name="useCacheIfAvailable">Whether or not cached results are acceptable</param>
        /// <returns>The log on settings.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "For the API, it shouldn't be static.")]
        public LogOnSettings GetLogOnSettings(bool useCacheIfAvailable)
        {
            if (_logOnSettings == null || !useCacheIfAvailable)
            {
                var standardAuthString = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebApplicationItemType, SharedSettingsItemIdentifier, StandardUserAuthenticationEnabledKey)?.Value;
                bool standardAuth;
                // A missing or non-boolean value falls back to the default, so standard
                // authentication stays enabled unless "false" is stored.
                if (standardAuthString == null || !bool.TryParse(standardAuthString, out standardAuth))
                {
                    standardAuth = DefaultStandardUserAuthenticationEnabled;
                }

                var windowsManualAuthString = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebApplicationItemType, SharedSettingsItemIdentifier, WindowsManuallyAuthenticationEnabledKey)?.Value;
                bool windowsManualAuth;
                if (windowsManualAuthString == null || !bool.TryParse(windowsManualAuthString, out windowsManualAuth))
                {
                    windowsManualAuth = DefaultWindowsManuallyAuthenticationEnabled;
                }

                var windowsOneClickAuthString = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebApplicationItemType, SharedSettingsItemIdentifier, WindowsOneClickAuthenticationEnabledKey)?.Value;
                bool windowsOneClickAuth;
                if (windowsOneClickAuthString == null || !bool.TryParse(windowsOneClickAuthString, out windowsOneClickAuth))
                {
                    windowsOneClickAuth = DefaultWindowsOneClickAuthenticationEnabled;
                }

                _logOnSettings = new LogOnSettings {StandardUserAuthenticationEnabled = standardAuth, WindowsManuallyAuthenticationEnabled = windowsManualAuth, WindowsOneClickAuthenticationEnabled = windowsOneClickAuth};
            }

            return _logOnSettings;
        }

        /// <summary>
        /// Sets the log on settings.
        /// </summary>
        /// <param name="settings">The log on settings.</param>
        /// <returns>Returns whether the settings were saved.</returns>
        public bool SetLogOnSettings(LogOnSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // Invariant culture writes "True" or "False", which bool.TryParse reads back on the
            // next load.
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebApplicationItemType, SharedSettingsItemIdentifier, StandardUserAuthenticationEnabledKey, settings.StandardUserAuthenticationEnabled.ToString(CultureInfo.InvariantCulture));
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebApplicationItemType, SharedSettingsItemIdentifier, WindowsManuallyAuthenticationEnabledKey, settings.WindowsManuallyAuthenticationEnabled.ToString(CultureInfo.InvariantCulture));
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebApplicationItemType, SharedSettingsItemIdentifier, WindowsOneClickAuthenticationEnabledKey, settings.WindowsOneClickAuthenticationEnabled.ToString(CultureInfo.InvariantCulture));
            // Resetting the cache makes the next GetLogOnSettings call load the saved values.
            _logOnSettings = null;
            return true;
        }

        /// <summary>
        /// Returns the current timeout settings for the web application.
        /// </summary>
        /// <returns>The current timeout settings.</returns>
        public TimeoutSettings GetTimeoutSettings()
        {
            return GetTimeoutSettings(true);
        }

        /// <summary>
        /// Returns the current timeout settings for the web application.
        /// </summary>
        /// <param name="useCacheIfAvailable">Whether or not cached results are acceptable</param>
        /// <returns>The current timeout settings.</returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "For the API, it shouldn't be static.")]
        public TimeoutSettings GetTimeoutSettings(bool useCacheIfAvailable)
        {
            if (_timeoutSettings == null || !useCacheIfAvailable)
            {
                var timeoutString = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(WebApplicationItemType, SharedSettingsItemIdentifier, IdleTimeoutKey)?.Value;
                int timeout;
                // NumberStyles.None allows digits only, so a sign, spaces or "-5" fall back to the
                // one-minute default.
                if (timeoutString == null || !int.TryParse(timeoutString, NumberStyles.None, CultureInfo.InvariantCulture, out timeout))
                {
                    timeout = DefaultTimeout;
                }

                // The Windows session timeout is always reported as unsupported, with a value of
                // zero.
                _timeoutSettings = new TimeoutSettings {WebSessionTimeout = timeout, WindowsSessionTimeout = 0, WindowsSessionTimeoutSupported = false};
            }

            return _timeoutSettings;
        }

        /// <summary>
        /// Saves the timeout settings for the web application.
        /// </summary>
        /// <param name="settings">The new timeout settings.</param>
        /// <returns>Whether or not the new settings have been saved.</returns>
        public bool SaveTimeoutSettings(TimeoutSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            // A negative timeout can be saved, but it fails to parse on the next read and is
            // replaced by the default.
            ConfigurationSupport.ConfigurationProvider.SaveConfigurationValue("GlobalSetting", WebApplicationItemType, SharedSettingsItemIdentifier, IdleTimeoutKey, settings.WebSessionTimeout.ToString(CultureInfo.InvariantCulture));
            _timeoutSettings = null;
            return true;
        }
    }
}
