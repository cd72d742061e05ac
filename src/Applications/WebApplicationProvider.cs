/*
 * Decides which menu and configuration applications an identity may see. Each request checks the
 * identity id, resolves the user through the authorization provider and loads the settings bundle.
 * It then takes either the identity's listed application Ids or, when it has no list, every
 * application. The result is narrowed first by the user's privileges and then by the license state
 * of each application's feature. Every bundle request reads and parses the settings file again,
 * and the filters are deferred queries evaluated when the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types.Applications;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Licensing;
using Framework.Web.Types.Logging;
using Hmi.Web.Applications.Interfaces;
using Hmi.Web.Applications.Models;

namespace Hmi.Web.Applications
{
#pragma warning disable CA1305
    [FactoryProductionTarget(typeof(IWebApplicationProvider))]
    public class WebApplicationProvider : IWebApplicationProvider
    {
        private const string LoggingSource = "WebApplicationProvider";
        private readonly IWebLogger _webLogger;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IWebAuthorizationProvider _authProvider;
        private readonly IWebLicenseProvider _licenseProvider;

        /// <summary>
        /// Resolves its dependencies from the object factory and the static support classes. The
        /// injecting constructor rejects any null dependency with ArgumentNullException.
        /// </summary>
        public WebApplicationProvider() : this(new Logger("WebApplicationProvider").Instance, ObjectFactory.Resolve<IApplicationSettingsService>(), AuthorizationSupport.AuthorizationProvider, LicenseSupport.LicenseProvider)
        {
        }

        public WebApplicationProvider(IWebLogger webLogger, IApplicationSettingsService applicationSettingsService, IWebAuthorizationProvider authProvider, IWebLicenseProvider licenseProvider)
        {
            _webLogger = webLogger ?? throw new ArgumentNullException("webLogger");
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException("applicationSettingsService");
            _authProvider = authProvider ?? throw new ArgumentNullException("authProvider");
            _licenseProvider = licenseProvider ?? throw new ArgumentNullException("licenseProvider");
        }

        public IEnumerable<FrameworkApplication> GetAllApplications()
        {
            // A null bundle gives a null list, which the mapper turns into an empty result.
            var applicationsSettings = _applicationSettingsService.GetApplicationSettingsBundle()?.ApplicationsSettings;
            return ApplicationSettingsMapper.ApplicationSettingsListToFramework(applicationsSettings);
        }

        public IEnumerable<FrameworkApplication> GetApplications(string identityId)
        {
            if (string.IsNullOrEmpty(identityId))
            {
                var errorMessage = $"In order to get applications the identity in the request shouldn't be null or empty";
                _webLogger.LogError(LoggingSource, errorMessage);
                throw new ArgumentException(errorMessage, nameof(identityId));
            }

            var identity = _authProvider.GetWebUser(identityId);
            // An unknown, invalid or unauthorized user gets an empty list and a warning, not an
            // exception; only a null or empty identity id throws.
            if (identity == null || !identity.IsValidUser || identity.AuthorizedUser == null)
            {
                _webLogger.LogWarning("Authentication", $"The specified user is not a valid user: {identityId}");
                return new List<FrameworkConfigurationApplication>();
            }

            var bundle = _applicationSettingsService.GetApplicationSettingsBundle();

            // Takes the first entry whose Id equals identityId under ordinal comparison, so later
            // duplicates are ignored. A missing entry and an entry with null ApplicationIds both
            // leave this null.
            var appIdsForUser = bundle?.ApplicationsForId?.FirstOrDefault(a => a.Id == identityId)?.ApplicationIds;

            IEnumerable<FrameworkApplication> apps;
            if (appIdsForUser == null)
            {
                // With no per-identity list, every application is used, which reads the settings
                // file a second time.
                apps = GetAllApplications();
            }
            else
            {
                // Reached only when the bundle exists. Example: a list of [a, c] over applications
                // a, b, c keeps a and c; an empty list keeps none.
                apps = ApplicationSettingsMapper.ApplicationSettingsListToFramework(bundle.ApplicationsSettings?.Where(a => appIdsForUser.Contains(a.Id)));
            }

            // Enabled is not used as a filter here; disabled entries pass through with their flag
            // copied.
            apps = FilterApplicationByPrivilege(identity.AuthorizedUser, apps);
            apps = FilterApplicationByFeatureId(apps);
            return apps;
        }

        public IEnumerable<FrameworkConfigurationApplication> GetConfigurationApplications(string identityId)
        {
            if (string.IsNullOrEmpty(identityId))
            {
                var errorMessage = $"In order to get configuration applications the identity in the request shouldn't be null or empty";
                _webLogger.LogError(LoggingSource, errorMessage);
                throw new ArgumentException(errorMessage);
            }

            var identity = _authProvider.GetWebUser(identityId);
            if (identity == null || !identity.IsValidUser || identity.AuthorizedUser == null)
            {
                _webLogger.LogWarning("Authentication", $"The specified user is not a valid user: {identityId}");
                return new List<FrameworkConfigurationApplication>();
            }

            var bundle = _applicationSettingsService.GetApplicationSettingsBundle();

            var appIdsForUser = bundle?.ConfigurationApplicationsForId?.FirstOrDefault(a => a.Id == identityId)?.ConfigurationApplicationIds;

            IEnumerable<FrameworkConfigurationApplication> apps;
            if (appIdsForUser == null)
            {
                apps = GetAllConfigurationApplications();
            }
            else
            {
                // Filtering happens before mapping, so the custom script Enabled override is
                // applied only to entries this identity can see.
                apps = ApplicationSettingsMapper.ConfigurationApplicationSettingsListToFramework(bundle.ConfigurationApplicationsSettings?.Where(a => appIdsForUser.Contains(a.Id)));
            }

            apps = FilterApplicationByPrivilege(identity.AuthorizedUser, apps);
            apps = FilterApplicationByFeatureId(apps);
            return apps;
        }

        private IEnumerable<FrameworkConfigurationApplication> GetAllConfigurationApplications()
        {
            // Goes through the configuration mapper, so the custom script entry gets its Enabled
            // value from the configuration provider here too.
            var configurationApplicationsSettings = _applicationSettingsService.GetApplicationSettingsBundle()?.ConfigurationApplicationsSettings;
            return ApplicationSettingsMapper.ConfigurationApplicationSettingsListToFramework(configurationApplicationsSettings);
        }

        /// <summary>
        /// Filters the application by privilege using the required privilege of the app and the current privileges of the user
        /// If the application's required privilege is null or whitespace, then the app will be included, regardless of user privileges.
        /// </summary>
        /// <typeparam name="T">Type deriving from FrameworkApplication</typeparam>
        /// <param name="user">The user</param>
        /// <param name="applications">A collection of applications to filter</param>
        /// <returns>An IEnumerable of FrameworkApplication objects, filtered by privilege</returns>
        private static IEnumerable<T> FilterApplicationByPrivilege<T>(IWebUser user, IEnumerable<T> applications) where T : FrameworkApplication
        {
            if (applications == null)
            {
                return new List<T>();
            }

            // A user with no privileges only sees applications whose RequiredPrivilege is blank.
            var privileges = user.Privileges ?? new List<string>();

            // Deferred: the condition runs for each application when the result is enumerated,
            // first inside the license filter.
            return applications.Where(a => string.IsNullOrWhiteSpace(a.RequiredPrivilege) || privileges.Contains(a.RequiredPrivilege));
        }

        /// <summary>
        /// Filters the application by feature ID using LicenseFeature of the app and the current license state of the system
        /// If the applications' LicenseFeature is null or whitespace, then the app will be included, regardless of the current license state.
        /// </summary>
        /// <typeparam name="T">Type deriving from FrameworkApplication</typeparam>
        /// <param name="applications">A collection of applications to filter</param>
        /// <returns>An IEnumerable of FrameworkApplication objects, filtered by LicenseFeature</returns>
        private IEnumerable<T> FilterApplicationByFeatureId<T>(IEnumerable<T> applications) where T : FrameworkApplication
        {
            if (applications == null)
            {
                return new List<T>();
            }

            // Enumerates the input once to collect each distinct non-blank feature in first-seen
            // order, so the license provider is asked about each feature once.
            var knownFeatureIds = applications.Where(a => !string.IsNullOrWhiteSpace(a.LicenseFeature)).Select(a => a.LicenseFeature).Distinct().ToList();
            // Results are read by index below, so they must line up one to one with
            // knownFeatureIds.
            var featureActivationResults = _licenseProvider.AreFeaturesActive(knownFeatureIds);
            var featureIdDictionary = new Dictionary<string, bool>();
            for (int i = 0; i < knownFeatureIds.Count; i++)
            {
                // Example: apps with features A, B, A and one blank give keys [A, B]. Results
                // [true, false] map A to true and B to false.
                featureIdDictionary.Add(knownFeatureIds[i], featureActivationResults[i]);
            }

            // Distinct and the dictionary both use default ordinal string comparison, so every
            // non-blank feature seen above has a key. Continuing the example, both A apps and the
            // blank one are kept and the B app is dropped.
            return applications.Where(a => string.IsNullOrWhiteSpace(a.LicenseFeature) || featureIdDictionary[a.LicenseFeature]);
        }
    }
#pragma warning restore CA1305
}
