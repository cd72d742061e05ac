// Stand-in for the host web framework's provider interfaces (Framework.Web.Types.*), which can't be had.
// Each holds the public instance members of the provider that implements it.
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Principal;
using Framework.Web.Types.Applications;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Configuration;
using Framework.Web.Types.Internationalization;
using Framework.Web.Types.Library;
using Framework.Web.Types.Security;
using Framework.Web.Types.Selection;
using Framework.Web.Types.Teams;

namespace Framework.Web.Types.Logging
{
    public interface IWebLogger
    {
        void SetLocation(string location);
        void LogAudit(string category, string details);
        void LogAudit(string category, string details, string extendedInformation);
        void LogDebug(string category, string details);
        void LogDebug(string category, string details, string extendedInformation);
        void LogDebug(string category, string details, Exception exception);
        void LogInformation(string category, string details);
        void LogInformation(string category, string details, string extendedInformation);
        void LogInformation(string category, string details, Exception exception);
        void LogWarning(string category, string details);
        void LogWarning(string category, string details, string extendedInformation);
        void LogWarning(string category, string details, Exception exception);
        void LogError(string category, string details);
        void LogError(string category, string details, string extendedInformation);
        void LogError(string category, string details, Exception exception);
    }
}

namespace Framework.Web.Types.Configuration
{
    public interface IWebConfigurationProvider
    {
        ConfigurationEntry GetConfigurationValue(string itemTypeName, string itemIdentifier, string itemKey);
        ConfigurationEntry GetConfigurationValueForIdentity(string forIdentityId, string itemTypeName, string itemIdentifier, string itemKey);
        IReadOnlyCollection<ConfigurationEntry> GetConfigurationValues(string itemTypeName);
        IReadOnlyCollection<ConfigurationEntry> GetConfigurationValues(string itemTypeName, string itemIdentifier);
        IReadOnlyCollection<ConfigurationEntry> GetConfigurationValuesForIdentity(string forIdentityId, string itemTypeName);
        IReadOnlyCollection<ConfigurationEntry> GetConfigurationValuesForIdentity(string forIdentityId, string itemTypeName, string itemIdentifier);
        string GetLocalSystemDataServiceAddress(string relativeAddress);
        string GetRequiredPrivilegeToSaveGlobalConfigurationViaWeb(string itemTypeName, string itemIdentifier, string itemKey);
        void RemoveConfigurationValue(string itemTypeName, string itemIdentifier, string itemKey);
        void RemoveConfigurationValue(string ownerIdentityId, string itemTypeName, string itemIdentifier, string itemKey);
        void RemoveConfigurationValues(string itemTypeName);
        void RemoveConfigurationValues(string itemTypeName, string itemIdentifier);
        void SaveConfigurationValue(string ownerIdentityId, string itemTypeName, string itemIdentifier, string itemKey, string value);
        void SaveConfigurationValue(ConfigurationEntry configuration);
        void SaveConfigurationValues(IEnumerable<ConfigurationEntry> configurations);
    }

    public interface IWebProductInformationProvider
    {
        ProductInformation GetProductInformation();
    }
}

namespace Framework.Web.Types.Authorization
{
    public interface IWebUser : IPrincipal
    {
        string DisplayName { get; set; }
        string FullyQualifiedName { get; set; }
        IReadOnlyCollection<string> Privileges { get; set; }
        IReadOnlyCollection<WebTeam> Teams { get; }
        bool HasPrivilege(string privilege);
    }

    public interface IWebAuthorizationProvider
    {
        AuthorizationResult GetWebUser(string userName, SecureString password);
        AuthorizationResult GetWebUser(string identityId);
        AuthorizationResult GetWebUser(string identityId, bool allowCache);
        AuthorizationResult GetWebUserByValidationCode(string identityId, string validationCode);
        bool IsValidIdentityId(string identityId);
        bool AreEqual(IWebUser webUserA, IWebUser webUserB);
        bool AreEqual(string identityIdA, string identityIdB);
        AuthorizationResult GetWebUser(WindowsIdentity windowsIdentity);
        AuthorizationResult GetWebUser(WindowsIdentity windowsIdentity, bool allowCache);
    }

    public interface ISessionInformationProvider
    {
        TimeSpan MaximumCacheAge { get; set; }
        TimeSpan SessionManagementInterval { get; set; }
        void SaveSessionInformation(Guid id, string sessionInformation);
        string GetSessionInformation(Guid id);
        void DeleteSessionInformation(Guid id);
    }
}

namespace Framework.Web.Types.Applications
{
    public interface IWebApplicationProvider
    {
        IEnumerable<FrameworkApplication> GetAllApplications();
        IEnumerable<FrameworkApplication> GetApplications(string identityId);
        IEnumerable<FrameworkConfigurationApplication> GetConfigurationApplications(string identityId);
    }
}

namespace Framework.Web.Types.Licensing
{
    public interface IWebLicenseProvider
    {
        IList<bool> AreFeaturesActive(IList<string> featureKeys);
        IList<bool> AreFeaturesActive(IList<string> featureKeys, bool useCache);
        bool IsFeatureActive(string featureKey);
        bool IsFeatureActive(string featureKey, bool useCache);
    }
}

namespace Framework.Web.Types.Teams
{
    public interface IWebTeamProvider
    {
        Guid GetGlobalTeamId();
        string GetUnassignedTeamName();
        string GetGlobalTeamName();
        Guid GetUnassignedTeamId();
        bool IsTeamModeEnabled();
    }
}

namespace Framework.Web.Types.Internationalization
{
    public interface IWebInternationalizationProvider
    {
        LanguageIdentifier[] GetAvailableLanguages();
        LanguageIdentifier[] GetAvailableLanguages(bool refreshCache);
        RegionIdentifier[] GetAvailableRegions();
        string GetCurrencySymbolForRegion(string region);
        IEnumerable<string> GetCurrencySymbols();
        string GetDefaultCurrencySymbol();
        InternationalizationSettings GetSystemSettings();
        InternationalizationSettings GetUserSettings(string identityId);
        LanguageIdentifier SaveSystemLanguageSettings(string language);
        RegionIdentifier SaveSystemRegionalSettings(string region, string currencySymbol);
        LanguageIdentifier SaveUserLanguageSettings(string identityId, string language);
        RegionIdentifier SaveUserRegionalSettings(string identityId, string region);
        ResourceSet GetStringsForResourceSetAndLocale(string resourceSet, string localeName);
        IReadOnlyCollection<ResourceSet> GetStringsForResourceSetsAndLocale(string[] resourceSets, string localeName);
    }

    public interface IWebTimeZoneProvider
    {
        IanaTimeZone GetCurrentTimeZone(string language);
        IReadOnlyCollection<IanaTimeZone> GetTimeZones(string language);
    }
}

namespace Framework.Web.Types.Library
{
    public interface IWebLibraryProvider
    {
        string GetApplicationName(Guid applicationId);
        bool DeleteSingleLibraryItem(Guid itemId);
        LibraryContentItemModel GetSingleLibraryItem(Guid itemId, IWebUser asUser, bool checkLicenses);
        IEnumerable<LibraryContentItemModel> GetLibraryItemList(Guid contentType, IWebUser asUser, bool includeSharedItems, bool checkLicenses);
        bool SaveSingleLibraryItemAndChildren(LibraryContentItemModel model);
        void UpdateShareInformation(Guid itemId, string nameWhenShared, Guid[] teamsSharedWith);
        Dictionary<Guid, string> ImportMenu(Dictionary<Guid, LibraryContentItemModel> libraryItems);
    }
}

namespace Framework.Web.Types.Selection
{
    public interface IWebSelectionProvider
    {
        SelectionResult GetDevicesAndTopics(string culture, bool useCache);
    }
}

namespace Framework.Web.Types.Security
{
    public interface IWebSecuritySettingsProvider
    {
        AuthorizedHostsSettings GetIntegrationSettings();
        AuthorizedHostsSettings GetIntegrationSettings(bool useCacheIfAvailable);
        void SaveIntegrationSettings(AuthorizedHostsSettings authorizedHostsSettings);
        bool AtLeastOneWindowsUserIsSupervisor();
        LogOnSettings GetLogOnSettings();
        LogOnSettings GetLogOnSettings(bool useCacheIfAvailable);
        bool SetLogOnSettings(LogOnSettings settings);
        TimeoutSettings GetTimeoutSettings();
        TimeoutSettings GetTimeoutSettings(bool useCacheIfAvailable);
        bool SaveTimeoutSettings(TimeoutSettings settings);
    }
}

namespace Framework.Web.Types.Environment
{
    public interface IWebEnvironment
    {
        void Initialize();
        void Banner_ApplicationStart();
        bool Banner_AuthenticateRequest(object sender, EventArgs e);
        bool Banner_StartRequest(object sender, EventArgs e);
        bool Banner_EndRequest(object sender, EventArgs e);
        void SystemDataService_ApplicationStart();
        bool SystemDataService_AuthenticateRequest(object sender, EventArgs e);
        bool SystemDataService_StartRequest(object sender, EventArgs e);
        bool SystemDataService_EndRequest(object sender, EventArgs e);
    }
}
