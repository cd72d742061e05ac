/*
 * Tests how the selection provider builds device folders, device types and topic groups from
 * metadata that a fake client returns for GetDevices and GetTopics.
 */
using System.Linq;
using Hmi.Web.Selection;
using Protobuf.ProjectMetadata;
using Xunit;

namespace Hmi.Web.Tests
{
    public class SelectionTests
    {
        /// <summary>
        /// Each system name becomes a device whose id is its index. Only the first device gets the
        /// reported type; the others get an empty one.
        /// </summary>
        private static WebSelectionProvider Provider(string[] systemNames, string reportedType = "", params TopicMetadata[] topics)
        {
            var client = new FakeGenericClient();
            var devices = new DeviceMetadataCollection();
            devices.Devices.AddRange(systemNames.Select((name, i) => new DeviceMetadata { DeviceId = i.ToString(), Name = name, SystemName = name, DeviceType = i == 0 ? reportedType : "" }));
            var topicCollection = new TopicMetadataCollection();
            topicCollection.Topics.AddRange(topics);
            client.Replies["GetDevices"] = devices;
            client.Replies["GetTopics"] = topicCollection;
            return new WebSelectionProvider(client, null);
        }

        [Fact]
        public void FoldersFromDottedSystemNames_SingleSegmentNamesSkipped_TypesFromTheFirstThreeSegments()
        {
            // Worked example: "A.D" becomes device D in folder A, and "A.B.C" becomes C in folder
            // A.B. "A.B.E.F" sits one folder deeper, and its type is its first three segments,
            // A.B.E. "X" has one segment and is left out. The types come out sorted as A.B.C,
            // A.B.E, A.D.
            var result = Provider(new[] { "A.B.C", "A.D", "X", "A.B.E.F" }).GetDevicesAndTopics("en", false);

            var a = result.SortedDeviceGroups.Single();
            Assert.Equal("A", a.Name);
            Assert.Equal(new[] { "D" }, a.Devices.Select(d => d.Name));
            var b = a.Groups.Single();
            Assert.Equal("A.B", b.DeviceGroupKey);
            Assert.Equal(new[] { "C" }, b.Devices.Select(d => d.Name));
            var f = b.Groups.Single().Devices.Single();
            Assert.Equal("A.B.E.F", f.SystemName);
            Assert.Equal("A.B.E", f.DeviceType);
            Assert.Equal(new[] { "A.B.C", "A.B.E", "A.D" }, result.DeviceTypes.Select(t => t.Key));
        }

        [Fact]
        public void ReportedDeviceTypesAreUsedWhenThereAreAny()
        {
            // When any device reports a type, that type is used instead of types derived from
            // names, so only Meter is listed.
            var result = Provider(new[] { "A.B", "A.C" }, "Meter").GetDevicesAndTopics("en", false);
            Assert.Equal(new[] { "Meter" }, result.DeviceTypes.Select(t => t.Key));
        }

        [Fact]
        public void TopicGroupsOfOneNameAreMerged_AndSortedByName()
        {
            // Two groups share the name Power under different ids. They are merged into one group
            // keyed by the first id, g1, with its topics sorted by name, and Alarms is listed
            // before Power.
            var result = Provider(new[] { "A.B" }, "",
                new TopicMetadata { TopicGroupId = "g1", GroupName = "Power", TopicId = "w", TopicName = "Watts" },
                new TopicMetadata { TopicGroupId = "g2", GroupName = "Power", TopicId = "a", TopicName = "Amps" },
                new TopicMetadata { TopicGroupId = "g3", GroupName = "Alarms", TopicId = "t", TopicName = "Trip" }).GetDevicesAndTopics("en", false);

            Assert.Equal(new[] { "Alarms", "Power" }, result.SortedTopicGroups.Select(g => g.Name));
            var power = result.SortedTopicGroups.Last();
            Assert.Equal("g1", power.TopicGroupKey);
            Assert.Equal(new[] { "Amps", "Watts" }, power.Topics.Select(t => t.TopicName));
        }
    }
}
