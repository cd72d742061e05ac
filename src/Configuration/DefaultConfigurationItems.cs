/*
 * Fills an empty configuration map with built-in defaults, used when no configuration has been
 * loaded. LoadDefaultConfigValues runs a fixed sequence of group helpers. Each helper builds
 * ConfigurationEntry objects that carry an item type, an identifier, a key and a string value, and
 * passes them to AddDefaultConfiguration. That method files every entry under its ItemKey alone
 * and creates the list on first use, so the map holds one list of entries per key. The caller owns
 * the dictionary, which is filled in place; nothing is returned.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Framework.Web.Types.Configuration;

namespace Hmi.Web.Configuration
{
    /// <summary>
    /// Holds no state; every member works only on the dictionary passed in, so calls on different
    /// dictionaries don't interact.
    /// </summary>
    public static class DefaultConfigurationItems
    {
        /// <summary>
        /// Method to return default configuration values as these will be used in the absence of configuration
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
        public static void LoadDefaultConfigValues(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // Defaults are all-or-nothing: a map that already holds even one key is left
            // untouched, so loaded configuration is never mixed with these defaults or overridden
            // by them. A null map is ignored rather than rejected.
            if (configurations is null || configurations.Count > 0)
            {
                return;
            }

            // The nineteen keys added below are all distinct, so on the empty map each key ends up
            // with a list of exactly one entry. If two helpers ever shared a key, its entries
            // would be appended in the order these calls run.
            AddCoreUrls(configurations);
            AddCoreSettings(configurations);
            AddThemeSettings(configurations);
            AddGeneralSettings(configurations);
            AddAlarmSettings(configurations);
            AddAnnunciatorSettings(configurations);
            AddFeatureToggleSettings(configurations);
        }

        /// <summary>
        /// Groups entries by ItemKey alone and ignores ItemType and ItemIdentifier, so two entries
        /// with the same key in different groups would share one list. A duplicate is appended, not
        /// replaced.
        /// </summary>
        private static void AddDefaultConfiguration(
            Dictionary<string, List<ConfigurationEntry>> configurations,
            ConfigurationEntry entry)
        {
            // Dictionary.Add throws on an existing key, so the list is created only for the first
            // entry with a given key.
            if (!configurations.ContainsKey(entry.ItemKey))
            {
                configurations.Add(entry.ItemKey, new List<ConfigurationEntry>());
            }

            configurations[entry.ItemKey].Add(entry);
        }

        private static void AddCoreUrls(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // The help URLs keep the {0} format placeholder unfilled, and spaces in their paths
            // are already percent-encoded as %20.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "URL",
                ItemKey = "Help",
                Value = "help/{0}/6%20Operating/WebApps/WebApplications.htm"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "URL",
                ItemKey = "SettingsHelp",
                Value = "help/{0}/4%20Configuring/WebApps/Settings/Settings-Overview.htm"
            });
        }

        private static void AddCoreSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // Every value is stored as a string, flags such as "true" and counts such as "20"
            // included, so any typed use of them needs parsing.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "Server",
                ItemKey = "IsSecureConnectionRequired",
                Value = "true"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "URL",
                ItemKey = "DefaultWebsiteUrl",
                Value = "/WebHmi"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "URL",
                ItemKey = "RootService",
                Value = "/GarnovexDataService"
            });
        }

        private static void AddThemeSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // A hex colour string in #RRGGBB form.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "General",
                ItemKey = "DefaultColor",
                Value = "#089622"
            });

            // Entries keep the ItemType of their area, so this theme key is stored under Web
            // Application while the colour above is under Web Framework.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Shared Settings",
                ItemKey = "HighContrastToggleVisible",
                Value = "true"
            });
        }

        private static void AddGeneralSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Shared Settings",
                ItemKey = "IdleTimeoutInMinutes",
                Value = "20"
            });
        }

        private static void AddAlarmSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "AlarmViewerUpdateIntervalSeconds",
                Value = "1"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "TimeQuality_Enabled",
                Value = "true"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "PQAdvanced_Enabled",
                Value = "false"
            });

            // The MaxDisplayRecords limits differ per record kind: 2000 events, 1000 alarms, 500
            // incidents and 1000 alarm definitions.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "MaxDisplayRecordsEvents",
                Value = "2000"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "MaxDisplayRecordsAlarms",
                Value = "1000"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "MaxDisplayRecordsIncidents",
                Value = "500"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "MaxDisplayRecordsAlarmDefinitions",
                Value = "1000"
            });
        }

        private static void AddAnnunciatorSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // Annunciator keys use the same Alarm Settings identifier as AddAlarmSettings; only
            // the helper grouping separates them, not the stored data.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "AlarmAnnunciatorIsVisible",
                Value = "true"
            });

            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "AlarmStatusUpdateIntervalSeconds",
                Value = "3"
            });

            // Unlike the rest of this group, this value is a named mode string rather than a
            // boolean or a number.
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Application",
                ItemIdentifier = "Alarm Settings",
                ItemKey = "AlarmAnnunciatorCountAssignmentMode",
                Value = "Active-and-All"
            });
        }

        private static void AddFeatureToggleSettings(Dictionary<string, List<ConfigurationEntry>> configurations)
        {
            // The only entry under the Hide Feature identifier; its key names a feature rather
            // than a setting, with the value "true".
            AddDefaultConfiguration(configurations, new ConfigurationEntry
            {
                ItemType = "Web Framework",
                ItemIdentifier = "Hide Feature",
                ItemKey = "APP_LoginSettings",
                Value = "true"
            });
        }
    }
}
