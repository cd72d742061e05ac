/*
 * Converts the menu settings models read from the JSON file into the framework's application
 * types, copying each property one to one. The single-item mappers turn a null source into a
 * default framework object. The list mappers turn a null list into an empty list, so callers never
 * receive null. The configuration list mapper adds one rule: the entry whose Id equals
 * CustomScriptSetting has its Enabled flag replaced by a value from the configuration provider
 * before it is copied.
 */
using System.Collections.Generic;
using Framework.Web.Types.Applications;
using Framework.Web.Types.Configuration;
using Hmi.Web.Applications.Models;

namespace Hmi.Web.Applications
{
    internal static class ApplicationSettingsMapper
    {
        /// <summary>
        /// Id of the one configuration entry whose Enabled flag comes from the configuration
        /// provider instead of from the settings file.
        /// </summary>
        private static string CustomScriptSetting = "CustomScriptSetting";
        /// <summary>
        /// Together with the next two fields, these form the type, identifier and key passed to
        /// GetConfigurationValue for that lookup.
        /// </summary>
        private static string ItemType = "Web Application";
        private static string ItemIdentifier = "Diagrams Settings";
        private static string ItemKey = "IsCustomScript";

        internal static FrameworkApplication ApplicationSettingsToFramework(ApplicationSettings source)
        {
            if (source == null)
            {
                return new FrameworkApplication();
            }

            return new FrameworkApplication
            {
                Id = source.Id,
                DisplayName = source.DisplayName,
                Description = source.Description,
                ResourceSet = source.ResourceSet,
                Target = source.Target,
                Href = source.Href,
                RequiredPrivilege = source.RequiredPrivilege,
                Enabled = source.Enabled,
                Order = source.Order,
                IsFactoryApplication = source.IsFactoryApplication,
                LicenseFeature = source.LicenseFeature
            };
        }

        internal static IEnumerable<FrameworkApplication> ApplicationSettingsListToFramework(IEnumerable<ApplicationSettings> source)
        {
            var result = new List<FrameworkApplication>();

            if (source == null)
            {
                return result;
            }

            foreach (var s in source)
            {
                // A null element in the list maps to a default FrameworkApplication rather than
                // being skipped.
                result.Add(ApplicationSettingsToFramework(s));
            }

            return result;
        }

        internal static FrameworkConfigurationApplication ConfigurationApplicationSettingsToFramework(ConfigurationApplicationSettings source)
        {
            if (source == null)
            {
                return new FrameworkConfigurationApplication();
            }

            return new FrameworkConfigurationApplication
            {
                Id = source.Id,
                DisplayName = source.DisplayName,
                Description = source.Description,
                ResourceSet = source.ResourceSet,
                Target = source.Target,
                Href = source.Href,
                RequiredPrivilege = source.RequiredPrivilege,
                Enabled = source.Enabled,
                Order = source.Order,
                IsFactoryApplication = source.IsFactoryApplication,
                LicenseFeature = source.LicenseFeature,
                IsSettingComponent = source.IsSettingComponent,
                ContentUri = source.ContentUri,
                FolderKey = source.FolderKey,
                FolderResourceSet = source.FolderResourceSet
            };
        }

        internal static IEnumerable<FrameworkConfigurationApplication> ConfigurationApplicationSettingsListToFramework(IEnumerable<ConfigurationApplicationSettings> source)
        {
            var result = new List<FrameworkConfigurationApplication>();

            if (source == null)
            {
                return result;
            }

            foreach (var s in source)
            {
                // String equality here is ordinal and case-sensitive, so only this exact Id
                // triggers the lookup.
                if (s.Id == CustomScriptSetting)
                {
                    var enabled = false;
                    var scriptSetting = ConfigurationSupport.ConfigurationProvider.GetConfigurationValue(ItemType, ItemIdentifier, ItemKey);
                    if (scriptSetting != null && !string.IsNullOrEmpty(scriptSetting.Value))
                    {
                        // Only the exact lowercase string true enables it. True, yes or 1 leave it
                        // false, as does a missing or empty value.
                        enabled = scriptSetting.Value == "true";
                    }

                    // Writes into the caller's settings object, so the override stays on that
                    // object after mapping.
                    s.Enabled = enabled;
                }

                result.Add(ConfigurationApplicationSettingsToFramework(s));
            }

            return result;
        }
    }
}
