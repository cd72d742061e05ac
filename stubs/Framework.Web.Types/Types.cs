// Stand-in for the host web framework's data types (Framework.Web.Types.*), which can't be had:
// plain classes with the properties that the providers set and read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Framework.Web.Types.Configuration
{
    public class ConfigurationEntry
    {
        public string OwnerIdentityId { get; set; }
        public string ItemType { get; set; }
        public string ItemIdentifier { get; set; }
        public string ItemKey { get; set; }
        public string Value { get; set; }
    }

    public class ProductInformation
    {
        public string ProductDisplayName { get; set; }
        public string ProductCopyrightInformation { get; set; }
        public string CustomerInformationLine1 { get; set; }
        public string CustomerInformationLine2 { get; set; }
    }
}

namespace Framework.Web.Types.Authorization
{
    public class AuthorizationResult
    {
        public bool IsValidUser { get; set; }
        public bool ValidationCodeRequired { get; set; }
        public IWebUser AuthorizedUser { get; set; }
        public string SessionInformation { get; set; }
        public string FailureMessage { get; set; }
    }
}

namespace Framework.Web.Types.Applications
{
    public class FrameworkApplication
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string ResourceSet { get; set; }
        public string Target { get; set; }
        public string Href { get; set; }
        public string RequiredPrivilege { get; set; }
        public bool Enabled { get; set; }
        public int Order { get; set; }
        public bool IsFactoryApplication { get; set; }
        public string LicenseFeature { get; set; }
    }

    public class FrameworkConfigurationApplication : FrameworkApplication
    {
        public bool IsSettingComponent { get; set; }
        public string ContentUri { get; set; }
        public string FolderKey { get; set; }
        public string FolderResourceSet { get; set; }
    }
}

namespace Framework.Web.Types.Teams
{
    public class WebTeam
    {
        public WebTeam(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
    }
}

namespace Framework.Web.Types.Internationalization
{
    public class LanguageIdentifier
    {
        public string LanguageSpecifier { get; set; }
        public string LanguageDisplayName { get; set; }
    }

    public class CurrencyIdentifier
    {
        public string CurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
    }

    public class RegionIdentifier
    {
        public string RegionSpecifier { get; set; }
        public string RegionDisplayName { get; set; }
        public CurrencyIdentifier DefaultCurrency { get; set; }
    }

    public class InternationalizationSettings
    {
        public string CurrencyCode { get; set; }
        public bool DisplayCurrencyCodeWithMonetaryValue { get; set; }
        public string Language { get; set; }
        public string PreferredCurrencySymbol { get; set; }
        public string Region { get; set; }
    }

    public class ResourceString
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class ResourceSet
    {
        public string ResourceSetName { get; set; }
        public IEnumerable<ResourceString> Strings { get; set; }
    }

    public class IanaTimeZone
    {
        public string IanaTimeZoneName { get; set; }
        public string GenericName { get; set; }
        public string StandardName { get; set; }
        public string DaylightName { get; set; }
    }
}

namespace Framework.Web.Types.Library
{
    public enum LibraryContentItemType
    {
        Item,
        Folder
    }

    public class LibraryContentItemTag
    {
        public Guid ItemId { get; set; }
    }

    public class LibraryItemPermissions
    {
        public bool View { get; set; }
        public bool Copy { get; set; }
        public bool Edit { get; set; }
        public bool Move { get; set; }
        public bool Delete { get; set; }
        public bool Share { get; set; }
    }

    public class LibraryContentItemModel
    {
        public Guid ItemId { get; set; }
        public Guid? ParentId { get; set; }
        public Guid ContentType { get; set; }
        public LibraryContentItemType ItemType { get; set; }
        public string DisplayName { get; set; }
        public string OwnerId { get; set; }
        public bool IsPrivate { get; set; }
        public string NameWhenShared { get; set; }
        public Guid[] SharedWithTeamIds { get; set; }
        public IEnumerable<LibraryContentItemModel> Children { get; set; }
        public List<LibraryContentItemTag> Tags { get; set; }
        public LibraryItemPermissions Permissions { get; set; }

        public LibraryContentItemModel Clone(bool withChildren, bool withTags)
        {
            var clone = (LibraryContentItemModel)MemberwiseClone();
            clone.Children = withChildren ? Children?.Select(c => c.Clone(true, withTags)).ToList() : null;
            clone.Tags = withTags ? Tags?.ToList() : null;
            return clone;
        }
    }
}

namespace Framework.Web.Types.Selection
{
    public class SelectionDevice
    {
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public bool IsHistorical { get; set; }
        public bool IsRealTime { get; set; }
        public string Name { get; set; }
        public string SystemName { get; set; }
        public IEnumerable<Guid> TeamIds { get; set; }
        public IEnumerable<string> Topics { get; set; }
    }

    public class SelectionDeviceGroup
    {
        public string DeviceGroupKey { get; set; }
        public string Name { get; set; }
        public IEnumerable<SelectionDevice> Devices { get; set; } = new List<SelectionDevice>();
        public IEnumerable<SelectionDeviceGroup> Groups { get; set; } = new List<SelectionDeviceGroup>();
    }

    public class SelectionTopic
    {
        public string TopicGroupKey { get; set; }
        public string TopicId { get; set; }
        public string SystemName { get; set; }
        public string TopicName { get; set; }
        public string UnitName { get; set; }
        public string UnitSymbol { get; set; }
        public string TopicOccurrence { get; set; }
        public string TopicApplication { get; set; }
    }

    public class SelectionTopicGroup
    {
        public string TopicGroupKey { get; set; }
        public string Name { get; set; }
        public IEnumerable<SelectionTopic> Topics { get; set; }
    }

    public class SelectionResult
    {
        public IEnumerable<SelectionDeviceGroup> SortedDeviceGroups { get; set; }
        public IEnumerable<KeyValuePair<string, string>> DeviceTypes { get; set; }
        public IEnumerable<SelectionTopicGroup> SortedTopicGroups { get; set; }
        public IEnumerable<KeyValuePair<string, string>> Applications { get; set; }
    }
}

namespace Framework.Web.Types.Security
{
    public class AuthorizedHostsSettings
    {
        public IEnumerable<string> HostsThatCanBeRedirectedTo { get; set; }
        public IEnumerable<string> HostsThatCanFrame { get; set; }
    }

    public class LogOnSettings
    {
        public bool StandardUserAuthenticationEnabled { get; set; }
        public bool WindowsManuallyAuthenticationEnabled { get; set; }
        public bool WindowsOneClickAuthenticationEnabled { get; set; }
    }

    public class TimeoutSettings
    {
        public int WebSessionTimeout { get; set; }
        public int WindowsSessionTimeout { get; set; }
        public bool WindowsSessionTimeoutSupported { get; set; }
    }
}
