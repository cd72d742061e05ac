using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Configuration;
using Framework.Web.Types.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Hmi.Web.Configuration
{
    /// <summary>
    /// This class wraps the ConfigurationManager with a new interface for wider use by the product code
    /// </summary>
    [FactoryProductionTarget(typeof(IWebConfigurationProvider))]
    public class WebConfigProvider : IWebConfigurationProvider
    {
        #region Constants

        // Configuration file information
        private const string LoggingSource = "WebConfigProvider";
        private const string ConfigFolderName = "Configuration";
        private const string ConfigFileName = "HmiConfiguration.json";
        private const string AlarmSuppressionConfigFileName = "AlarmSuppressionRules.json";
        private const string AlarmShelveHistoryFileName = "AlarmShelveHistory.json";
        private const string DiagramsSettings = "Diagrams Settings";

        /// <summary>
        /// Hard coded from RootWebServices as Framework.Web.Types has information for Web Clients
        /// System.Dataservice is added to the config settings
        /// </summary>
        public const string SystemDataServiceName = "GarnovexDataService";
        
        /// <summary>
        ///  Root name of the directory where web assets are hosted
        /// </summary>
        public const string WebRoot = @"WebHmi";

        #endregion

        #region Fields

        /// <summary>
        /// Cache related to configuration item entries
        /// </summary>
        private static readonly Dictionary<string, List<ConfigurationEntry>> _configurations = new Dictionary<string, List<ConfigurationEntry>>();

        /// <summary>
        /// List of Alarm Entries
        /// </summary>
        private static List<Models.AlarmConfigurationEntry> _alarmConfigurations = new List<Models.AlarmConfigurationEntry>();

        /// <summary>
        /// Logger
        /// </summary>
        private readonly IWebLogger _webLogger;

        /// <summary>
        /// File Manipulation helper
        /// </summary>
        private readonly Interfaces.IFileAccessor _fileAccessor;


        /// <summary>
        /// Access to the current CurrentHttpContext provider.
        /// </summary>
        private readonly Interfaces.ICurrentHttpContext _currentHttpContext;

        /// <summary>
        /// Singleton Instance of the web authorization provider, set to null.
        /// </summary>
        private static IWebAuthorizationProvider _webAuthorizationProvider;

        //Single thread access locks
        private static readonly object _lock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public WebConfigProvider()
            : this(new Logger(LoggingSource).Instance, ObjectFactory.Resolve<Interfaces.IFileAccessor>(), ObjectFactory.Resolve<Interfaces.ICurrentHttpContext>())
        {
        }

        /// <summary>
        /// Constructor for Unit Testing
        /// </summary>
        /// <param name="webLogger"></param>
        /// <param name="fileAccessor"></param>
        /// <param name="currentHttpContext"></param>        
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",MessageId = "2",
            Justification = "depency injection")]
        public WebConfigProvider(IWebLogger webLogger, Interfaces.IFileAccessor fileAccessor, Interfaces.ICurrentHttpContext currentHttpContext)
        {
            _webLogger = webLogger;
            _fileAccessor = fileAccessor;
            _currentHttpContext = currentHttpContext;
        }

        #endregion

        #region IConfigurationProvider implementation

        /// <summary>
        /// Retrieve a value from a configuration repository based on item descriptors and item key.
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        /// <returns>Returns null if a value was not found for the constraints provided. This is not an error.
        /// Otherwise, returns the ConfigurationItem for the value.</returns>
        public ConfigurationEntry GetConfigurationValue(string itemTypeName, string itemIdentifier, string itemKey)
        {
            if (string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier)
                || string.IsNullOrEmpty(itemKey))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }
            // Every lookup reloads the file first, so edits made to the file on disk are picked up
            // on the next read without a restart.
            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();
                // No owner is passed, so the per-user tier never matches (OwnerIdsMatch returns false
                // for null) and the result is the site-wide entry, else the default, else null.
                return GetExactPrioritizedConfigurationValue(itemTypeName, itemIdentifier, itemKey);
            }
        }

        /// <summary>
        /// Retrieve a value from a configuration repository based on item descriptors and item key.
        /// </summary>
        /// <param name="forIdentityId">Identity ID of the user that will receive configuration Entry</param>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        /// <returns>Returns null if a value was not found for the constraints provided. This is not an error.
        /// Otherwise, returns the ConfigurationItem for the value.</returns>
        public ConfigurationEntry GetConfigurationValueForIdentity(string forIdentityId, string itemTypeName, string itemIdentifier, string itemKey)
        {
            if (string.IsNullOrEmpty(forIdentityId)
                || string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier)
                || string.IsNullOrEmpty(itemKey))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }
            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();
                // Precedence is user, then "GlobalSetting", then default. For example, with entries
                // for owners "", "GlobalSetting" and "u1", asking for "u1" returns the "u1" entry;
                // asking for "u2" returns the "GlobalSetting" entry.
                return GetExactPrioritizedConfigurationValue(itemTypeName, itemIdentifier, itemKey, forIdentityId);
            }
        }

        /// <summary>
        /// Retrieve all the values for all items of a specific item type.
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <returns>Returns null if a value was not found for the type name provided. This is not an error.
        /// Otherwise, returns the collection of ConfigurationItems for the type name.</returns>
        public IReadOnlyCollection<ConfigurationEntry> GetConfigurationValues(string itemTypeName)
        {
            if (string.IsNullOrEmpty(itemTypeName))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> results = new List<ConfigurationEntry>();
                // The cache is bucketed by ItemKey, so a whole-type query has to scan every bucket;
                // the cost grows with the total number of entries.
                foreach (string itemKey in _configurations.Keys)
                {
                    foreach (ConfigurationEntry config in _configurations[itemKey])
                    {
                        if (config.ItemType != itemTypeName)
                        {
                            continue;
                        }
                        // results holds at most one entry per type/identifier/key triple. The linear
                        // search makes this quadratic in the number of matches.
                        ConfigurationEntry currentItemType = results.FirstOrDefault(c => c.ItemType == config.ItemType && c.ItemIdentifier == config.ItemIdentifier && c.ItemKey == config.ItemKey);
                        bool exactNotFound = currentItemType == null;
                        bool isDefaultConfig = OwnerIdIsDefault(config.OwnerIdentityId);
                        bool isGlobalSetting = OwnerIdsMatch("GlobalSetting", config.OwnerIdentityId);
                        bool currentTypeIsDefault = currentItemType != null && OwnerIdIsDefault(currentItemType.OwnerIdentityId);

                        // Per-user entries are never picked here, so this overload only ever returns
                        // site-wide or default values.
                        if (exactNotFound && (isDefaultConfig || isGlobalSetting))
                        {
                            // This is currently the best match, add it
                            results.Add(config);
                        }
                        else if (currentTypeIsDefault && isGlobalSetting)
                        {
                            // This is a better match than the default, return it instead
                            results.Remove(currentItemType);
                            // Replacement depends on the order entries are met. A default seen after a
                            // global one for the same triple fails both branches and is skipped, so
                            // global still wins.
                            results.Add(config);
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Retrieve all the values for all items of a specific item type and item identifier.
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <returns>Returns null if a value was not found for the combination of parameters provided. This is not an error.
        /// Otherwise, returns the collection of ConfigurationItems for the combination of parameters.</returns>
        public IReadOnlyCollection<ConfigurationEntry> GetConfigurationValues(string itemTypeName, string itemIdentifier)
        {
            if (string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> results = new List<ConfigurationEntry>();
                // Same selection as the type-only overload, narrowed to one identifier; see the notes
                // there.
                foreach (string itemKey in _configurations.Keys)
                {
                    foreach (ConfigurationEntry config in _configurations[itemKey])
                    {
                        if (config.ItemType != itemTypeName || config.ItemIdentifier != itemIdentifier)
                        {
                            continue;
                        }
                        ConfigurationEntry currentItemType = results.FirstOrDefault(c => c.ItemType == config.ItemType && c.ItemIdentifier == config.ItemIdentifier && c.ItemKey == config.ItemKey);
                        bool exactNotFound = currentItemType == null;
                        bool isDefaultConfig = OwnerIdIsDefault(config.OwnerIdentityId);
                        bool isGlobalSetting = OwnerIdsMatch("GlobalSetting", config.OwnerIdentityId);
                        bool currentTypeIsDefault = currentItemType != null && OwnerIdIsDefault(currentItemType.OwnerIdentityId);

                        if (exactNotFound && (isDefaultConfig || isGlobalSetting))
                        {
                            // This is currently the best match, add it
                            results.Add(config);
                        }
                        else if (currentTypeIsDefault && isGlobalSetting)
                        {
                            // This is a better match than the default, return it instead
                            results.Remove(currentItemType);
                            results.Add(config);
                        }
                    }
                }

                return results;
            }
        }

        /// <summary>
        /// Retrieve all the values for all items of a specific item type.
        /// </summary>
        /// <param name="forIdentityId">Identity ID of the user that will receive configuration Entry</param>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <returns>Returns null if a value was not found for the type name provided. This is not an error.
        /// Otherwise, returns the collection of ConfigurationItems for the type name.</returns>
        public IReadOnlyCollection<ConfigurationEntry> GetConfigurationValuesForIdentity(string forIdentityId, string itemTypeName)
        {
            if (string.IsNullOrEmpty(forIdentityId)
                || string.IsNullOrEmpty(itemTypeName))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }
            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> results = new List<ConfigurationEntry>();
                foreach (string itemKey in _configurations.Keys)
                {
                    foreach (ConfigurationEntry config in _configurations[itemKey])
                    {
                        if (config.ItemType != itemTypeName)
                        {
                            continue;
                        }
                        ConfigurationEntry currentItemType = results.FirstOrDefault(c => c.ItemType == config.ItemType && c.ItemIdentifier == config.ItemIdentifier && c.ItemKey == config.ItemKey);
                        bool exactFound = currentItemType != null;
                        bool exactNotFound = currentItemType == null;
                        bool isDefaultConfig = OwnerIdIsDefault(config.OwnerIdentityId);
                        bool isGlobalSetting = OwnerIdsMatch("GlobalSetting", config.OwnerIdentityId);
                        // Unlike the site-wide overloads, entries owned by the requested identity also
                        // qualify. The comparison goes through the authorization provider, not plain
                        // string equality.
                        bool isForId = OwnerIdsMatch(config.OwnerIdentityId, forIdentityId);
                        bool currentTypeIsDefault = exactFound && OwnerIdIsDefault(currentItemType.OwnerIdentityId);
                        bool currentTypeIsGlobal = exactFound && OwnerIdsMatch("GlobalSetting", currentItemType.OwnerIdentityId);

                        // Any of the three tiers may seed the slot; later entries can only replace it
                        // with a more specific tier.
                        if (exactNotFound && (isDefaultConfig || isGlobalSetting || isForId))
                        {
                            // This is currently the best match, add it
                            results.Add(config);
                        }
                        else if (currentTypeIsDefault && isGlobalSetting)
                        {
                            // This is a better match than the default, return it instead
                            results.Remove(currentItemType);
                            results.Add(config);
                        }
                        else if ((currentTypeIsDefault || currentTypeIsGlobal) && isForId)
                        {
                            // This is a better match than the default or Global, return it instead
                            results.Remove(currentItemType);
                            results.Add(config);
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Retrieve all the values for all items of a specific item type and item identifier.
        /// </summary>
        /// <param name="forIdentityId">Identity ID of the user that will receive configuration Entry</param>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <returns>Returns null if a value was not found for the combination of parameters provided. This is not an error.
        /// Otherwise, returns the collection of ConfigurationItems for the combination of parameters.</returns>
        public IReadOnlyCollection<ConfigurationEntry> GetConfigurationValuesForIdentity(string forIdentityId, string itemTypeName, string itemIdentifier)
        {
            if (string.IsNullOrEmpty(forIdentityId)
                || string.IsNullOrEmpty(itemTypeName) 
                || string.IsNullOrEmpty(itemIdentifier))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            // Read under the lock that loads and saves take, so the cache cannot change meanwhile.
            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> results = new List<ConfigurationEntry>();
                // Same three-tier selection as the type-only identity overload, narrowed to one
                // identifier.
                foreach (string itemKey in _configurations.Keys)
                {
                    foreach (ConfigurationEntry config in _configurations[itemKey])
                    {
                        if (config.ItemType != itemTypeName || config.ItemIdentifier != itemIdentifier)
                        {
                            continue;
                        }
                        ConfigurationEntry currentItemType = results.FirstOrDefault(c => c.ItemType == config.ItemType && c.ItemIdentifier == config.ItemIdentifier && c.ItemKey == config.ItemKey);
                        bool exactFound = currentItemType != null;
                        bool exactNotFound = currentItemType == null;
                        bool isDefaultConfig = OwnerIdIsDefault(config.OwnerIdentityId);
                        bool isGlobalSetting = OwnerIdsMatch("GlobalSetting", config.OwnerIdentityId);
                        bool isForId = OwnerIdsMatch(config.OwnerIdentityId, forIdentityId);
                        bool currentTypeIsDefault = exactFound && OwnerIdIsDefault(currentItemType.OwnerIdentityId);
                        bool currentTypeIsGlobal = exactFound && OwnerIdsMatch("GlobalSetting", currentItemType.OwnerIdentityId);

                        if (exactNotFound && (isDefaultConfig || isGlobalSetting || isForId))
                        {
                            // This is currently the best match, add it
                            results.Add(config);
                        }
                        else if (currentTypeIsDefault && isGlobalSetting)
                        {
                            // This is a better match than the default, return it instead
                            results.Remove(currentItemType);
                            results.Add(config);
                        }
                        else if ((currentTypeIsDefault || currentTypeIsGlobal) && isForId)
                        {
                            // This is a better match than the default or Global, return it instead
                            results.Remove(currentItemType);
                            results.Add(config);
                        }
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Get the address of the system data service configured for use on this machine
        /// </summary>
        /// <param name="relativeAddress">Relative address of a service URL hosted under a Web Server.</param>
        /// <returns>A fully qualified address to the service as a string.
        /// The supplied service address is appended to the server URL.</returns>
        public string GetLocalSystemDataServiceAddress(string relativeAddress)
        {
            // Find the Data Service for this system
            string serverAddress = ConfigurationSupport.GetConfigurationValue(this, "Web Framework", @"URL", @"RootService", SystemDataServiceName);

            // The configured root service address is resolved against the local server, and
            // relativeAddress is appended to it.
            LocalServerAddress localAddress = new LocalServerAddress(this);
            var localUri = localAddress.GetServiceAddress(serverAddress, relativeAddress);

            return localUri.ToString();
        }

        /// <summary>
        /// Retrieve a Privilege to check what user permissions are required to modify global configurations - anything else 
        /// is supplied by the back end
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        public string GetRequiredPrivilegeToSaveGlobalConfigurationViaWeb(string itemTypeName, string itemIdentifier, string itemKey)
        {
            // The matching order matters: any key under "Alarm Settings" maps here, while the
            // palette mapping requires an exact key.
            if (itemTypeName == "Web Application" && itemIdentifier == "Alarm Settings")            //Alarm Configuration
            {
                return "Configuration.Alarms";
            }
            else if (itemTypeName == "Web Framework" && itemIdentifier == "ColorPalette" && itemKey == "ItemPriorityColors")   //Priority Color Configuration
            {
                return "Configuration.Alarms";
            }
            else if (itemTypeName == "Web Application" && itemIdentifier == DiagramsSettings)   //Diagram Settings
            {
                return "Tgml.AccessApplication";
            }
            else
            {
                // Unmapped items do not throw. They return a name that no real permission is
                // expected to match, so the caller's check fails for them.
                return "MissingPrivilegeMappingFor: " + itemKey;
            }
        }

        /// <summary>
        /// Delete a configuration value
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        public void RemoveConfigurationValue(string itemTypeName, string itemIdentifier, string itemKey)
        {
            if (string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier)
                || string.IsNullOrEmpty(itemKey))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            // Load, edit and write all happen under one lock so that concurrent saves cannot
            // interleave and lose changes. The lock is re-entrant, so the nested lock in
            // LoadConfigurationEntries is harmless.
            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> list = new List<ConfigurationEntry>();
                foreach (KeyValuePair<string, List<ConfigurationEntry>> item in _configurations)
                {
                    foreach (ConfigurationEntry entry in item.Value)
                    {
                        // Default entries are never removed, so after a delete, lookups fall back
                        // to the built-in value.
                        if (entry.ItemType == itemTypeName && entry.ItemIdentifier == itemIdentifier && entry.ItemKey == itemKey
                             && !OwnerIdIsDefault(entry.OwnerIdentityId))
                        {
                            list.Add(entry);
                        }
                    }
                }
                foreach (ConfigurationEntry configurationEntry in list)
                {
                    // Matches are collected first and removed afterwards, because removing while
                    // enumerating the same list would throw.
                    _configurations[configurationEntry.ItemKey].Remove(configurationEntry);
                }
                WriteConfigurationEntries();
            }
        }

        /// <summary>
        /// Delete a configuration value
        /// </summary>
        /// <param name="ownerIdentityId">Unique identifier for a configuration item, used to manage unique system privileges</param>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        public void RemoveConfigurationValue(string ownerIdentityId, string itemTypeName, string itemIdentifier, string itemKey)
        {
            // A null or empty owner is rejected, which keeps default entries out of reach of this
            // overload.
            if (string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier)
                || string.IsNullOrEmpty(itemKey)
                || OwnerIdIsDefault(ownerIdentityId))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            lock (_lock)
            {
                LoadConfigurationEntries();
                List<ConfigurationEntry> list = new List<ConfigurationEntry>();
                foreach (KeyValuePair<string, List<ConfigurationEntry>> item in _configurations)
                {
                    foreach (ConfigurationEntry entry in item.Value)
                    {
                        // Only the named owner's entry is removed; other users' and site-wide
                        // entries for the same item stay.
                        if (entry.ItemType == itemTypeName && entry.ItemIdentifier == itemIdentifier && entry.ItemKey == itemKey
                             && OwnerIdsMatch(entry.OwnerIdentityId, ownerIdentityId))
                        {
                            list.Add(entry);
                        }
                    }
                }
                foreach (ConfigurationEntry configurationEntry in list)
                {
                    _configurations[configurationEntry.ItemKey].Remove(configurationEntry);
                }
                WriteConfigurationEntries();
            }
        }

        /// <summary>
        /// Remove ALL configuration values with a specific item type.
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        public void RemoveConfigurationValues(string itemTypeName)
        {
            if (string.IsNullOrEmpty(itemTypeName))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> list = new List<ConfigurationEntry>();
                foreach (KeyValuePair<string, List<ConfigurationEntry>> item in _configurations)
                {
                    foreach (ConfigurationEntry entry in item.Value)
                    {
                        // Removes every site-wide and per-user entry of this type for all owners;
                        // only defaults remain.
                        if (entry.ItemType == itemTypeName
                             && !OwnerIdIsDefault(entry.OwnerIdentityId))
                        {
                            list.Add(entry);
                        }
                    }
                }
                foreach (ConfigurationEntry configurationEntry in list)
                {
                    _configurations[configurationEntry.ItemKey].Remove(configurationEntry);
                }
                WriteConfigurationEntries();
            }
        }

        /// <summary>
        /// Remove ALL configuration values with a specific item type and id.
        /// </summary>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        public void RemoveConfigurationValues(string itemTypeName, string itemIdentifier)
        {
            if (string.IsNullOrEmpty(itemTypeName)
                || string.IsNullOrEmpty(itemIdentifier))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            lock (_lock)
            {
                LoadConfigurationEntries();

                List<ConfigurationEntry> list = new List<ConfigurationEntry>();
                foreach (KeyValuePair<string, List<ConfigurationEntry>> item in _configurations)
                {
                    foreach (ConfigurationEntry entry in item.Value)
                    {
                        if (entry.ItemType == itemTypeName && entry.ItemIdentifier == itemIdentifier
                            && !OwnerIdIsDefault(entry.OwnerIdentityId))
                        {
                            list.Add(entry);
                        }
                    }
                }
                foreach (ConfigurationEntry configurationEntry in list)
                {
                    _configurations[configurationEntry.ItemKey].Remove(configurationEntry);
                }
                WriteConfigurationEntries();
            }
        }

        /// <summary>
        /// Save a configuration value, overwrite the value if it already exists
        /// </summary>
        /// <param name="ownerIdentityId">Unique identifier for a configuration item, used to manage unique system privileges</param>
        /// <param name="itemTypeName">Logical grouping of configuration items aka "App Teleswitch"</param>
        /// <param name="itemIdentifier">Unique identifier for a configuration item within the item type aka "Data Server Name"</param>
        /// <param name="itemKey">Key or name for a configuration value aka "URL"</param>
        /// <param name="value">Value stored in the configuration item.</param>
        public void SaveConfigurationValue(string ownerIdentityId, string itemTypeName, string itemIdentifier, string itemKey, string value)
        {
            ConfigurationEntry entry = new ConfigurationEntry
            {
                OwnerIdentityId = ownerIdentityId,
                ItemType = itemTypeName,
                ItemIdentifier = itemIdentifier,
                ItemKey = itemKey,
                Value = value
            };

            SaveConfigurationValue(entry);
        }

        /// <summary>
        /// Save a configuration value, overwrite the value if it already exists
        /// </summary>
        /// <param name="configuration">A configuration item to save.</param>
        public void SaveConfigurationValue(ConfigurationEntry configuration)
        {
            // A null entry is caught here too, since ConfigIsValidToSave checks for null before
            // reading properties.
            if (!ConfigIsValidToSave(configuration))
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            lock (_lock)
            {
                LoadConfigurationEntries();
                AddOrUpdateConfiguration(configuration);
                WriteConfigurationEntries();
            }
        }

        /// <summary>
        /// Save a configuration value, overwrite the value if it already exists
        /// </summary>
        /// <param name="configurations">A list of configuration items to save.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "It is validated")]
        public void SaveConfigurationValues(IEnumerable<ConfigurationEntry> configurations)
        {
            if (configurations == null)
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            bool allItemsValid = true;
            // Null values are turned into empty strings before validation, so a batch never fails
            // because of a null Value. This changes the caller's objects in place.
            configurations.Where(c => c.Value == null).ToList().ForEach(c => { c.Value = string.Empty; });

            // Validation is all-or-nothing: one bad entry rejects the whole batch before anything
            // is written.
            foreach (ConfigurationEntry config in configurations)
            {
                allItemsValid = ConfigIsValidToSave(config);
                if (!allItemsValid)
                {
                    break;
                }
            }

            if (!allItemsValid)
            {
                throw new ArgumentException("Required parameters should not be null or empty");
            }

            lock (_lock)
            {
                LoadConfigurationEntries();

                foreach (ConfigurationEntry config in configurations)
                {
                    AddOrUpdateConfiguration(config);
                }

                WriteConfigurationEntries();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Load configuration items into memory.
        /// </summary>
        private void LoadConfigurationEntries()
        {
            lock (_lock)
            {
                // Defaults are loaded again on every call. Entries from the file then replace
                // matching cached entries, so file values override cached ones.
                DefaultConfigurationItems.LoadDefaultConfigValues(_configurations);
                // Read file
                string jsonConfigurationFileText = "";
                try
                {
                    // Read failures are logged and rethrown; callers see the original exception.
                    jsonConfigurationFileText = _fileAccessor.ReadAllText(ConfigFolderName, ConfigFileName);
                }
                catch
                {
                    _webLogger.LogError(LoggingSource, "There was an issue reading from the web configuration repository");
                    throw;
                }

                // Early Exit
                if (String.IsNullOrEmpty(jsonConfigurationFileText))
                {
                    // An empty file leaves only the defaults and the entries already cached in
                    // memory.
                    return;
                }

                // Convert into Configuration Entries
                Models.ConfigurationEntries entries = JsonConvert.DeserializeObject<Models.ConfigurationEntries>(jsonConfigurationFileText);

                // Add into appropriate buckets
                foreach (ConfigurationEntry entry in entries.Entries)
                {
                    if (!_configurations.ContainsKey(entry.ItemKey))
                    {
                        _configurations.Add(entry.ItemKey, new List<ConfigurationEntry>());
                    }

                    // Matching uses OwnerIdsMatch, which is false whenever either owner is empty.
                    // So default-owned entries read from the file are always appended rather than
                    // replacing one already cached.
                    ConfigurationEntry result = _configurations[entry.ItemKey].FirstOrDefault(c => c.ItemType == entry.ItemType && c.ItemIdentifier == entry.ItemIdentifier && OwnerIdsMatch(c.OwnerIdentityId, entry.OwnerIdentityId));
                    if (result == null)
                    {
                        _configurations[entry.ItemKey].Add(entry);
                    }
                    else
                    {
                        // Replace the value in memory with the value from the file
                        _configurations[entry.ItemKey].Remove(result);
                        _configurations[entry.ItemKey].Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Serialize the loaded configuration entries and write them to file.
        /// </summary>
        private void WriteConfigurationEntries()
        {
            Models.ConfigurationEntries entries = new Models.ConfigurationEntries();
            foreach (KeyValuePair<string, List<ConfigurationEntry>> itemBucket in _configurations)
            {
                foreach (ConfigurationEntry entry in itemBucket.Value)
                {
                    // Only site-wide and per-user entries are written; default entries are left
                    // out of the file.
                    if (!OwnerIdIsDefault(entry.OwnerIdentityId))
                    {
                        entries.Entries.Add(entry);
                    }
                }
            }
            // The whole file is rewritten from the cache on each change.
            string jsonConfigurationFileText = JsonConvert.SerializeObject(entries, Formatting.Indented);
            try
            {
                _fileAccessor.WriteAllText(ConfigFolderName, ConfigFileName, jsonConfigurationFileText);
            }
            catch
            {
                _webLogger.LogError(LoggingSource, "There was an issue writing to the web configuration repository");
                throw;
            }
        }

        /// <summary>
        /// Copmmon logic to get prioritized value from servers using siteless in mind
        /// </summary>
        /// <param name="itemType"></param>
        /// <param name="itemId"></param>
        /// <param name="itemKey"></param>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        private static ConfigurationEntry GetExactPrioritizedConfigurationValue(string itemType, string itemId, string itemKey, string ownerId = null)
        {
            // Returns null both when the key was never seen and when no tier matches.
            if (!_configurations.ContainsKey(itemKey))
            {
                return null;
            }
            // Find by key and ID
            return _configurations[itemKey].FirstOrDefault(c => c.ItemType == itemType && c.ItemIdentifier == itemId && c.ItemKey == itemKey && OwnerIdsMatch(c.OwnerIdentityId, ownerId)) ??
                // Otherwise find global value
                _configurations[itemKey].FirstOrDefault(c => c.ItemType == itemType && c.ItemIdentifier == itemId && c.ItemKey == itemKey && c.OwnerIdentityId == "GlobalSetting") ??
                    // Otherwise find default value
                    _configurations[itemKey].FirstOrDefault(c => c.ItemType == itemType && c.ItemIdentifier == itemId && c.ItemKey == itemKey && OwnerIdIsDefault(c.OwnerIdentityId));
        }

        /// <summary>
        /// This internal library ensures that a file cannot be saved or writeen unless the required properties are set
        /// </summary>
        /// <param name="entry">ConfigurationEntry being verified that it has the properties required to be saved.</param>
        /// <returns>True if the entry is valid to be saved, otherwise false.</returns>
        private bool ConfigIsValidToSave(ConfigurationEntry entry)
        {
            // Value may be empty but not null; every other field must be non-empty, including the
            // owner. This means defaults can never be saved through here.
            if (entry == null
                || string.IsNullOrEmpty(entry.ItemIdentifier)
                || string.IsNullOrEmpty(entry.ItemKey)
                || string.IsNullOrEmpty(entry.ItemType)
                || string.IsNullOrEmpty(entry.OwnerIdentityId)
                || entry.Value == null)
            {
                // Logged under the folder name rather than LoggingSource.
                _webLogger.LogError(ConfigFolderName, $"ConfigurationItem is invalid and cannot be saved. Type={entry?.ItemType ?? string.Empty}, Identifier={entry?.ItemIdentifier ?? string.Empty}, Key={entry?.ItemKey ?? string.Empty}, Owner={entry?.OwnerIdentityId ?? string.Empty}, Value={entry?.Value ?? string.Empty}.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add configration value - first remove if exist then add new one
        /// </summary>
        /// <param name="entry"></param>
        private static void AddOrUpdateConfiguration(ConfigurationEntry entry)
        {
            // If someone tries to add an item with a value that has not been registered,
            //        create it and register it.
            if (_configurations.ContainsKey(entry.ItemKey))
            {
                var config = _configurations.FirstOrDefault(c => c.Key == entry.ItemKey).Value.FirstOrDefault(c => c.ItemIdentifier == entry.ItemIdentifier && c.ItemKey == entry.ItemKey && c.ItemType == entry.ItemType && OwnerIdsMatch(c.OwnerIdentityId, entry.OwnerIdentityId));
                if (config == null)
                {
                    _configurations[entry.ItemKey].Add(entry);
                }
                else
                {
                    // Updates the cached object in place, which also changes any instance already
                    // returned to a caller.
                    config.Value = entry.Value;
                }
            }
            else
            {
                _configurations.Add(entry.ItemKey, new List<ConfigurationEntry> { entry });
            }
        }

        #region Null or Empty OwnerId Methods  

        /// <summary>
        /// Compares an configuration OwnerIdentityId to string.Empty or null.
        /// </summary>
        /// <param name="ownerId">The OwnerIdentityId to check.</param>
        /// <returns>True for string.Empty or null ownerId, otherwise false.</returns>
        private static bool OwnerIdIsDefault(string ownerId)
        {
            return string.IsNullOrEmpty(ownerId);
        }

        /// <summary>
        /// Tests the equality of two owner identity IDs using the provider's AreEqual method.
        /// </summary>
        /// <param name="ownerA">Owner identity ID to compare.</param>
        /// <param name="ownerB">Owner identity ID to compare.</param>
        /// <returns>True if ID's are equal, otherwise false.</returns>
        private static bool OwnerIdsMatch(string ownerA, string ownerB)
        {
            // Empty owners never match anything, including each other. Default entries are found
            // only through OwnerIdIsDefault.
            if (string.IsNullOrEmpty(ownerA) || string.IsNullOrEmpty(ownerB))
            {
                return false;
            }
            // Resolved lazily and shared by all instances. Concurrent first calls may both resolve
            // it.
            if (_webAuthorizationProvider == null)
            {
                _webAuthorizationProvider = ObjectFactory.Resolve<IWebAuthorizationProvider>();
            }
            return _webAuthorizationProvider.AreEqual(ownerA, ownerB);
        }

        #endregion   

        #endregion
    }
}
