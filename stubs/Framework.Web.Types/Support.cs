// Stand-in for the host web framework's support classes (Framework.Web.Types.*), which can't be had.
using System;
using System.Collections.Generic;
using System.Web;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Configuration;
using Framework.Web.Types.Library;
using Framework.Web.Types.Licensing;
using Framework.Web.Types.Logging;
using Framework.Web.Types.Teams;
using Newtonsoft.Json;

namespace Framework.Web.Types
{
    public static class JsonSerializer
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static string Serialize(object value, JsonSerializerSettings settings)
        {
            return JsonConvert.SerializeObject(value, settings);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}

namespace Framework.Web.Types.Logging
{
    public class Logger
    {
        public Logger(string category)
        {
            Instance = ObjectFactory.Resolve<IWebLogger>();
            Instance.SetLocation(category);
        }

        public IWebLogger Instance { get; }
    }
}

namespace Framework.Web.Types.Configuration
{
    public static class ConfigurationSupport
    {
        public static IWebConfigurationProvider ConfigurationProvider => ObjectFactory.Resolve<IWebConfigurationProvider>();

        public static string GetConfigurationValue(IWebConfigurationProvider provider, string itemType, string itemIdentifier, string itemKey, string defaultValue)
        {
            return provider.GetConfigurationValue(itemType, itemIdentifier, itemKey)?.Value ?? defaultValue;
        }
    }
}

namespace Framework.Web.Types.Licensing
{
    public static class LicenseSupport
    {
        public static IWebLicenseProvider LicenseProvider => ObjectFactory.Resolve<IWebLicenseProvider>();
    }
}

namespace Framework.Web.Types.Teams
{
    public static class TeamSupport
    {
        public static IWebTeamProvider TeamProvider => ObjectFactory.Resolve<IWebTeamProvider>();
    }
}

namespace Framework.Web.Types.Authorization
{
    public static class AuthorizationSupport
    {
        /// <summary>
        /// The framework keeps one id per browser session; this stand-in serves one browser session a process.
        /// </summary>
        private static readonly Lazy<Guid> BrowserSessionId = new Lazy<Guid>(Guid.NewGuid, true);

        public static IWebAuthorizationProvider AuthorizationProvider => ObjectFactory.Resolve<IWebAuthorizationProvider>();

        public static string IdentityId(IWebUser user)
        {
            return user.Identity.Name;
        }

        public static string GetCurrentUserIdentity()
        {
            return HttpContext.Current?.User is IWebUser user ? IdentityId(user) : null;
        }

        public static string GetCurrentUserSessionInformation()
        {
            return ObjectFactory.Resolve<ISessionInformationProvider>().GetSessionInformation(BrowserSessionId.Value);
        }

        public static void ReplaceCurrentUserSessionInformation(string sessionInformation)
        {
            ObjectFactory.Resolve<ISessionInformationProvider>().SaveSessionInformation(BrowserSessionId.Value, sessionInformation);
        }
    }
}

namespace Framework.Web.Types.Library
{
    public static class LibrarySupport
    {
        public static bool CanOwnItem(Guid contentType, IWebUser user)
        {
            return user != null && user.Identity.IsAuthenticated;
        }

        public static bool CanEditItem(Guid contentType, IWebUser user, string ownerId)
        {
            return user != null && AuthorizationSupport.AuthorizationProvider.AreEqual(AuthorizationSupport.IdentityId(user), ownerId);
        }

        public static bool CanDeleteItem(Guid contentType, IWebUser user, string ownerId)
        {
            return CanEditItem(contentType, user, ownerId);
        }

        public static bool CanShareItem(Guid contentType, IWebUser user, string ownerId, bool teamModeEnabled)
        {
            return teamModeEnabled && CanEditItem(contentType, user, ownerId);
        }

        public static void SetLibraryItemTags(LibraryContentItemModel item, Dictionary<Guid, List<LibraryContentItemTag>> tagsByItemId)
        {
            item.Tags = tagsByItemId.TryGetValue(item.ItemId, out var tags) ? tags : new List<LibraryContentItemTag>();
        }

        public static void SetLibraryItemShareDetails(LibraryContentItemModel item)
        {
            // Team mode is off: there are no share details to add.
        }
    }
}
