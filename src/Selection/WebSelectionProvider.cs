using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types.Authorization;
using Framework.Web.Types.Internationalization;
using Framework.Web.Types.Selection;
using GenericGrpcStandard.Interfaces;
using GenericGrpcStandard.Client;
using Protobuf.ProjectMetadata;
using SelectionDevice = Framework.Web.Types.Selection.SelectionDevice;

namespace Hmi.Web.Selection
{
    /// <summary>
    /// This class is Brownfield's implementation of the IWebSelectionProvider interface.
    /// </summary>
    [FactoryProductionTarget(typeof(IWebSelectionProvider))]
    public class WebSelectionProvider : IWebSelectionProvider
    {
        /// <summary>
        /// A Generic Grpc generic client instance for communication with Platform Point Service
        /// </summary>
        private readonly IGenericClient _genericClient;

        /// <summary>
        /// The i web internationalization provider
        /// </summary>
        private readonly IWebInternationalizationProvider _webInternationalizationProvider;

        /// <summary>
        /// Empty constructor for use with WebTypes.SelectionSupport
        /// </summary>
        public WebSelectionProvider() : this(new GenericClient(), ObjectFactory.Resolve<IWebInternationalizationProvider>())
        {
        }

        /// <summary>
        /// Constructor that allows setting of the IGenericClient instance.
        /// </summary>
        /// <param name="genericClient">IGenericClient that facilitates the communication between HMI Web and Blue.</param>
        /// <param name="webInternationalizationProvider">IWebInternationalizationProvider</param>
        public WebSelectionProvider(IGenericClient genericClient, IWebInternationalizationProvider webInternationalizationProvider)
        {
            // Neither argument is checked for null; the internationalization provider is
            // null-checked where it is used, but a null generic client fails on the first device
            // query.
            _genericClient = genericClient;
            _webInternationalizationProvider = webInternationalizationProvider;
        }

        /// <summary>
        /// Queries Platform for a list of available devices.
        /// </summary>
        /// <returns>A DeviceMetadataCollection of devices.</returns>
        private DeviceMetadataCollection GetDevicesFromPlatform()
        {
            // The project descriptor is fixed, so only devices from Project1 are ever returned
            // whatever the caller asks for.
            return _genericClient.Invoke<MetadataRequest, DeviceMetadataCollection>(
                Communications.GarnovexWebServiceClientChannel.Instance.ClientChannel,
                "ProjectMetadata",
                "GetDevices",
                new MetadataRequest { ProjectDescriptor = "Project1" }
            );
        }

        /// <summary>
        /// Queries platform for a list of available topics.
        /// </summary>
        /// <returns>A TopicMetadataCollection of topics.</returns>
        private TopicMetadataCollection GetTopicsFromPlatform()
        {
            // Uses the same fixed project descriptor as the device query, so topics and devices
            // come from the same project.
            return _genericClient.Invoke<MetadataRequest, TopicMetadataCollection>(
                Communications.GarnovexWebServiceClientChannel.Instance.ClientChannel,
                "ProjectMetadata",
                "GetTopics",
                new MetadataRequest { ProjectDescriptor = "Project1" }
            );
        }

        /// <summary>
        /// Converts a DeviceMetadata protobuf from Blue to a selection service device.
        /// </summary>
        /// <param name="deviceGrpc">DeviceMetadata from Blue</param>
        /// <returns>SelectionDevice to be consumed by HMI Web.</returns>
        private static SelectionDevice DeviceGrpcToSelectionDevice(DeviceMetadata deviceGrpc)
        {
            // Only the last dotted segment is shown, so "Site.Area.Pump1" gives the name "Pump1",
            // and an empty or null name becomes "N/A".
            var name = string.IsNullOrEmpty(deviceGrpc.Name) ? "N/A" : deviceGrpc.Name.Split('.').LastOrDefault();
            return new SelectionDevice
            {
                DeviceId = deviceGrpc.DeviceId,
                DeviceType = deviceGrpc.DeviceType,
                IsHistorical = deviceGrpc.IsHistorical,
                IsRealTime = deviceGrpc.IsRealTime,
                Name = name,
                SystemName = deviceGrpc.SystemName,
                TeamIds = deviceGrpc.TeamIds == null ? new List<Guid>() : deviceGrpc.TeamIds.Select(x => new Guid(x)).ToList(),
                Topics = deviceGrpc.Topics == null ? new List<string>() : deviceGrpc.Topics.ToList()
            };
        }

        /// <summary>
        /// Returns a device and topic selection result.
        /// </summary>
        /// <param name="culture">The culture</param>
        /// <param name="useCache">If touse the cached results.</param>
        /// <returns>Returns a SelectionResult device in the SelectionService.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public SelectionResult GetDevicesAndTopics(string culture, bool useCache)
        {
            // Returned unfilled when there are no devices, so topics and applications are also
            // left unset in that case.
            var selectionResult = new SelectionResult();
            var devices = GetDevicesFromPlatform();
            // If there aren't any devices, we need to bail early
            if (!devices.Devices.Any())
            {
                return selectionResult;
            }

            // Device types built from the first three segments of each system name; these are used
            // only when no device reports its own type.
            HashSet<string> dataProviderTypes = new HashSet<string>();
            HashSet<string> deviceTypes = new HashSet<string>();
            HashSet<string> folders = new HashSet<string>();
            Dictionary<string, SelectionDeviceGroup> folderNodes = new Dictionary<string, SelectionDeviceGroup>();

            foreach (var device in devices.Devices)
            {
                if (device != null &&
                    !string.IsNullOrEmpty(device.SystemName))
                {
                    // Platform is returning a fully qualified path. At this moment, we are assuming that this is going to always be Project1.
                    string[] fullyQualifiedDeviceNameParts = device.SystemName.Split('.');
                    // Names with a single segment are skipped, because a leaf needs at least one
                    // folder above it to hang from.
                    if (fullyQualifiedDeviceNameParts.Length >= 2)
                    {
                        var deviceType = GetDeviceType(device.SystemName);
                        if (!dataProviderTypes.Contains(deviceType))
                        {
                            dataProviderTypes.Add(deviceType);
                        }

                        // The first segment is the top-level folder; this set decides which
                        // folders become the root groups of the result.
                        var fullAudianceName = fullyQualifiedDeviceNameParts[0];
                        if (!folders.Contains(fullAudianceName))
                        {
                            folders.Add(fullAudianceName);
                        }

                        // Folders must be created before the leaf, because CreateLeafNode drops a
                        // device whose parent folder path is not yet in folderNodes.
                        for (int i = 0; i < fullyQualifiedDeviceNameParts.Length; i++)
                        {
                            // Path of the segments before index i; for "A.B.C" and i = 2 this is
                            // "A.B", the parent path used for the leaf.
                            string folderPath = string.Join(".", fullyQualifiedDeviceNameParts.Take(i));
                            if (i == fullyQualifiedDeviceNameParts.Length - 1)
                            {
                                SelectionDevice leafNode = CreateLeafNode(device, folderPath, folderNodes);
                                if (leafNode != null)
                                {
                                    // A device with no type of its own gets the derived type,
                                    // which is not added to deviceTypes, so it only shows through
                                    // the fallback list.
                                    if (string.IsNullOrEmpty(leafNode.DeviceType))
                                    {
                                        leafNode.DeviceType = GetDeviceType(device.SystemName);
                                    }
                                    else if (!deviceTypes.Contains(leafNode.DeviceType))
                                    {
                                        deviceTypes.Add(leafNode.DeviceType);
                                    }
                                }
                            }
                            else
                            {
                                string folderName = fullyQualifiedDeviceNameParts[i];
                                // The argument names are swapped against the callee: the path
                                // through segment i is passed as the folder path and the shorter
                                // path as its parent. For "A.B.C" and i = 1 this creates folder
                                // "A.B" named "B" under "A".
                                string parentFolderPath = string.Join(".", fullyQualifiedDeviceNameParts.Take(i + 1));
                                CreateFolderNode(folderName, parentFolderPath, folderPath, folderNodes);
                            }
                        }
                    }
                }
            }

            List<SelectionDeviceGroup> sortedDeviceGroups = new List<SelectionDeviceGroup>();
            // The root groups are sorted by name; a root group's path is its name.
            foreach (string audience in folders.OrderBy(f => f))
            {
                if (folderNodes.ContainsKey(audience))
                {
                    sortedDeviceGroups.Add(folderNodes[audience]);
                }
            }
            selectionResult.SortedDeviceGroups = sortedDeviceGroups;

            // Reported device types are preferred; the types derived from system names are used
            // only if no device reported one.
            if (deviceTypes.Count > 0)
            {
                selectionResult.DeviceTypes = deviceTypes.OrderBy(s => s).Select(x => new KeyValuePair<string, string>(x, x)).ToArray();
            }
            else
            {
                selectionResult.DeviceTypes = dataProviderTypes.OrderBy(s => s).Select(x => new KeyValuePair<string, string>(x, x)).ToArray();
            }

            selectionResult.SortedTopicGroups = GetTopicGroups();

            // Every topic is given the same fixed application value, so this list normally holds a
            // single entry.
            IEnumerable<string> applicationValues =
                from g in selectionResult.SortedTopicGroups
                from t in g.Topics
                select t.TopicApplication;

            IEnumerable<string> uniqueApplicationValues = applicationValues.Distinct();

            List<KeyValuePair<string, string>> applications = new List<KeyValuePair<string, string>>();
            foreach (string applicationValue in uniqueApplicationValues)
            {
                applications.Add(new KeyValuePair<string, string>(applicationValue, applicationValue));
            }

            selectionResult.Applications = applications;

            return selectionResult;
        }

        /// <summary>
        /// Returns the topic groups, sorted by name, with their topics sorted by name.
        /// </summary>
        /// <returns>The sorted topic groups.</returns>
        private IEnumerable<SelectionTopicGroup> GetTopicGroups()
        {
            // Both lookups are built for the user's language; an empty locale is passed on
            // unchanged when no language is known.
            var webLocale = GetLocale();
            var dataPointLookup = GetDataPointNameLookup(webLocale);
            var groupLookup = GetGroupNameLookup(webLocale);
            var topicGroups = new List<SelectionTopicGroup>();

            var topics = GetTopicsFromPlatform();
            // If there aren't any topics, we need to bail early
            if (!topics.Topics.Any())
            {
                return topicGroups;
            }

            foreach (var topicGroup in topics.Topics.GroupBy(x => x.TopicGroupId))
            {
                // The group name is taken from the first topic of the group unless a translation
                // exists for the group id.
                var groupName = LookupTranslation(topicGroup.Key, topicGroup.First().GroupName, groupLookup);
                var groupTopics = new List<SelectionTopic>();
                foreach (var topic in topicGroup)
                {
                    groupTopics.Add(new SelectionTopic
                    {
                        TopicGroupKey = topic.TopicGroupId,
                        TopicId = topic.TopicId,
                        SystemName = topic.SystemName,
                        TopicName = LookupTranslation(topic.TopicId, topic.TopicName, dataPointLookup),
                        UnitName = topic.UnitsId,
                        UnitSymbol = topic.UnitsId,
                        TopicOccurrence = "CDM.MdValue.COMMON",
                        TopicApplication = "CDM.MdValue.COMMON"
                    });
                }
                // Groups with different ids but the same translated name are merged into one,
                // keeping the first group's key.
                var existingGroup = topicGroups.FirstOrDefault(x => x.Name == groupName);
                if (existingGroup != null)
                {
                    // Topics are copied into a new list because the existing collection may not
                    // support adding items.
                    var existingTopics = new List<SelectionTopic>(existingGroup.Topics);
                    existingTopics.AddRange(groupTopics);
                    existingGroup.Topics = existingTopics;
                }
                else
                {
                    var newGroup = new SelectionTopicGroup
                    {
                        TopicGroupKey = topicGroup.Key,
                        Name = groupName
                    };
                    newGroup.Topics = groupTopics;
                    topicGroups.Add(newGroup);
                }
            }

            foreach (var topicGroup in topicGroups)
            {
                // Topics are sorted only after all merging is done, so merged groups end up in one
                // combined order.
                topicGroup.Topics = topicGroup.Topics.OrderBy(x => x.TopicName).ToArray();
            }

            return topicGroups.OrderBy(x => x.Name).ToArray();
        }

        /// <summary>
        /// Lookup a translated label, or return default value if none exists.
        /// </summary>
        /// <param name="key">Attempt to lookup</param>
        /// <param name="defaultValue">Value to use if key cannot be found</param>
        /// <param name="lookup">Lookup dictionary</param>
        /// <returns>The translated label, or the default value.</returns>
        private static string LookupTranslation(string key, string defaultValue, Dictionary<string, string> lookup)
        {
            string translation;
            // Blank keys are never looked up, so a topic without an id always keeps its default
            // name.
            if (!string.IsNullOrWhiteSpace(key) && lookup.TryGetValue(key, out translation))
            {
                return translation;
            }

            return defaultValue;
        }

        /// <summary>
        /// Returns a dictionary with the localized key/string pairs for the metadata group names.
        /// </summary>
        /// <param name="locale">The locale.</param>
        /// <returns>A set of localized Key/string pairs for the metadata group names.</returns>
        private Dictionary<string, string> GetGroupNameLookup(string locale)
        {
            return GetCaseInsensativeLookup("Metadata", locale);
        }

        /// <summary>
        ///  Returns a dictionary with the localized key/string pairs for the datapoint names.
        /// </summary>
        /// <param name="locale">The locale.</param>
        /// <returns>A set of localized Key/string pairs for the metadata datapoints.</returns>
        private Dictionary<string, string> GetDataPointNameLookup(string locale)
        {
            return GetCaseInsensativeLookup("Tags", locale);
        }

        /// <summary>
        /// Returns a dictionary with the localized key/string pairs for the matching resource set.
        /// </summary>
        /// <param name="resourceSet">Resource set to query</param>
        /// <param name="locale">The PME locale string</param>
        /// <returns>A dictionary using a case insensativeify for keys.</returns>
        private Dictionary<string, string> GetCaseInsensativeLookup(string resourceSet, string locale)
        {
            // This is a case insensitive comparer for the lookup
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // Without an internationalization provider the lookup stays empty and every label
            // falls back to its default value.
            if (_webInternationalizationProvider != null)
            {
                foreach (ResourceString resource in _webInternationalizationProvider.GetStringsForResourceSetAndLocale(resourceSet, locale).Strings)
                {
                    // The indexer is used so duplicate keys, including those differing only in
                    // case, keep the last value instead of throwing.
                    returnDictionary[resource.Key] = resource.Value;
                }
            }

            return returnDictionary;
        }

        /// <summary>
        /// Returns the locale string in the correct format for platform DataPoint name lookups.
        /// </summary>
        /// <returns>PME version of the locale.</returns>
        private string GetLocale()
        {
            // Yields an empty string when the provider, the user settings or the language is null.
            return _webInternationalizationProvider?.GetUserSettings(AuthorizationSupport.GetCurrentUserIdentity())?.Language ?? string.Empty;
        }

        /// <summary>
        /// Create a Selection leaf node from the device, parent folder path, and folderNodes used to construct a tree of folder nodes.
        /// </summary>
        /// <param name="device">The device to add as a leaf</param>
        /// <param name="parentFolderPath">The path of the folder that holds the leaf</param>
        /// <param name="folderNodes">The folder nodes by path</param>
        /// <returns>The created leaf, or null if the parent folder does not exist.</returns>
        private static SelectionDevice CreateLeafNode(DeviceMetadata device, string parentFolderPath, Dictionary<string, SelectionDeviceGroup> folderNodes)
        {
            SelectionDevice leaf = null;
            if (folderNodes.ContainsKey(parentFolderPath))
            {
                // The cast assumes Devices is a List; any other collection type gives null and the
                // Add below throws.
                var folderDevices = folderNodes[parentFolderPath].Devices as List<SelectionDevice>; // Explicit cast to list so we can add an item to the collection
                leaf = DeviceGrpcToSelectionDevice(device);
                folderDevices.Add(leaf);
            }
            return leaf;
        }

        /// <summary>
        /// Add a folder node for a given folder path. If the parent folder exists, add this folder to that parent folder. Otherwise, associate the folder with the root folder (folder with empty path).
        /// </summary>
        /// <param name="folderName">The name of the folder</param>
        /// <param name="folderPath">The path of the folder</param>
        /// <param name="parentFolderPath">The path of the parent folder</param>
        /// <param name="folderNodes">The folder nodes by path</param>
        private static void CreateFolderNode(string folderName, string folderPath, string parentFolderPath, Dictionary<string, SelectionDeviceGroup> folderNodes)
        {
            if (!folderNodes.ContainsKey(folderPath))
            {
                var folder = new SelectionDeviceGroup
                {
                    DeviceGroupKey = folderPath,
                    Name = folderName
                };
                folderNodes.Add(folderPath, folder);

                if (!string.IsNullOrEmpty(parentFolderPath) && folderNodes.ContainsKey(parentFolderPath))
                {
                    // Like the device list, Groups must be a List for the new folder to be added
                    // to its parent.
                    var parentFolderGroups = folderNodes[parentFolderPath].Groups as List<SelectionDeviceGroup>;
                    parentFolderGroups.Add(folder);
                }
            }
        }

        /// <summary>
        /// Builds device type string from device system name.
        /// </summary>
        /// <param name="deviceSystemName">System name of the device to build the type from</param>
        /// <returns>Built device type string</returns>
        private static string GetDeviceType(string deviceSystemName)
        {
            // Keeps at most the first three dotted segments: "A.B.C.D" gives "A.B.C", and "A.B"
            // stays "A.B".
            return string.Join(".", deviceSystemName.Split('.').Take(3));
        }
    }
}
