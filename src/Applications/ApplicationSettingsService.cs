/*
 * Loads the application menu bundle from ApplicationMenuConfig.json in the Configuration folder
 * through IFileAccessor and deserializes it with Newtonsoft.Json. A read failure is logged and
 * rethrown. Empty content or malformed JSON yields an empty bundle, so only file access errors
 * reach the caller.
 */
using Framework.Dependencies;
using Framework.Web.Types.Logging;
using Hmi.Web.Applications.Interfaces;
using Hmi.Web.Applications.Models;
using Hmi.Web.Configuration.Interfaces;
using Newtonsoft.Json;

namespace Hmi.Web.Applications
{
    [FactoryProductionTarget(typeof(IApplicationSettingsService))]
    public class ApplicationSettingsService : IApplicationSettingsService
    {
        private const string ConfigFolderName = "Configuration";
        private const string SettingsFileName = "ApplicationMenuConfig.json";
        private const string LoggingSource = "ApplicationSettingsService";
        private readonly IFileAccessor _fileAccessor;
        private readonly IWebLogger _webLogger;

        /// <summary>
        /// Resolves its own logger and IFileAccessor and passes them to the injecting constructor,
        /// which does no null checks.
        /// </summary>
        public ApplicationSettingsService() : this(new Logger("ApplicationSettingsService").Instance, ObjectFactory.Resolve<IFileAccessor>())
        {
        }

        public ApplicationSettingsService(IWebLogger webLogger, IFileAccessor fileAccessor)
        {
            _fileAccessor = fileAccessor;
            _webLogger = webLogger;
        }

        public ApplicationSettingsBundle GetApplicationSettingsBundle()
        {
            string content;
            try
            {
                content = _fileAccessor.ReadAllText(ConfigFolderName, SettingsFileName);
            }
            catch
            {
                _webLogger.LogError(LoggingSource, "There was an issue reading from the application menu settings repository");
                throw;
            }

            if (string.IsNullOrEmpty(content))
            {
                return new ApplicationSettingsBundle();
            }

            try
            {
                // JSON text consisting of null deserializes to null, not to an empty bundle, so
                // callers must allow for a null result.
                return JsonConvert.DeserializeObject<ApplicationSettingsBundle>(content);
            }
            catch (JsonException ex)
            {
                // Only JsonException is caught here; any other exception from deserialization
                // propagates.
                _webLogger.LogError(LoggingSource, "There was an issue deserializing the ApplicationMenuConfig file.", ex);
                return new ApplicationSettingsBundle();
            }
        }
    }
}
