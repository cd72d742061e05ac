/*
 * Tests WebConfigProvider over the in-memory file accessor. The checks cover precedence, where a
 * user's entry beats the GlobalSetting entry and that beats a default read from
 * Configuration/HmiConfiguration.json. They also cover site-wide reads that ignore user entries,
 * removal, batch saves that are all or nothing, the privilege needed to save a global setting,
 * joining of local server addresses, and reads from two threads. Each provider gets null as its
 * third argument.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Framework.Web.Types.Configuration;
using Hmi.Web.Configuration;
using Newtonsoft.Json;
using Xunit;

namespace Hmi.Web.Tests
{
    /// <summary>
    /// WebConfigProvider keeps one cache a process, so each test uses item types of its own.
    /// </summary>
    public class ConfigurationTests
    {
        /// <summary>
        /// Writes a file of the form {"Entries":[...]} holding one entry with an empty owner, which
        /// the tests treat as the default value. An empty owner passed to SaveConfigurationValues
        /// is refused instead, as OneInvalidEntryRefusesTheWholeBatch shows.
        /// </summary>
        private static MemoryFileAccessor FileWithDefault(string itemType, string key)
        {
            var files = new MemoryFileAccessor();
            var entries = new { Entries = new[] { new ConfigurationEntry { OwnerIdentityId = "", ItemType = itemType, ItemIdentifier = "Id", ItemKey = key, Value = "default" } } };
            files.WriteAllText("Configuration", "HmiConfiguration.json", JsonConvert.SerializeObject(entries));
            return files;
        }

        [Fact]
        public void UserOverGlobalOverDefault_InEveryIdentityRead()
        {
            var provider = new WebConfigProvider(new FakeLogger(), FileWithDefault("Precedence", "PrecedenceKey"), null);
            // With only the default present, any identity is expected to read "default".
            Assert.Equal("default", provider.GetConfigurationValueForIdentity("u1", "Precedence", "Id", "PrecedenceKey").Value);

            provider.SaveConfigurationValue("GlobalSetting", "Precedence", "Id", "PrecedenceKey", "global");
            Assert.Equal("global", provider.GetConfigurationValueForIdentity("u1", "Precedence", "Id", "PrecedenceKey").Value);

            provider.SaveConfigurationValue("u1", "Precedence", "Id", "PrecedenceKey", "user");
            // The entry was saved for "u1" but is read as "U1", so identity matching is expected
            // to ignore case.
            Assert.Equal("user", provider.GetConfigurationValueForIdentity("U1", "Precedence", "Id", "PrecedenceKey").Value);
            // u2 has no entry of its own, so it falls back to the global value, not the default.
            Assert.Equal("global", provider.GetConfigurationValueForIdentity("u2", "Precedence", "Id", "PrecedenceKey").Value);
            // The reads by item type alone and by item type plus identifier are expected to apply
            // the same precedence as the single-key read.
            Assert.Equal("user", provider.GetConfigurationValuesForIdentity("u1", "Precedence").Single().Value);
            Assert.Equal("global", provider.GetConfigurationValuesForIdentity("u2", "Precedence").Single().Value);
            Assert.Equal("user", provider.GetConfigurationValuesForIdentity("u1", "Precedence", "Id").Single().Value);
            Assert.Equal("global", provider.GetConfigurationValuesForIdentity("u2", "Precedence", "Id").Single().Value);
        }

        [Fact]
        public void SiteWideReadsNeverReturnAUsersEntry()
        {
            var provider = new WebConfigProvider(new FakeLogger(), FileWithDefault("SiteWide", "SiteWideKey"), null);
            // A user entry exists from here on, yet the three site-wide reads below are expected
            // to return the default, not "user".
            provider.SaveConfigurationValue("u1", "SiteWide", "Id", "SiteWideKey", "user");

            Assert.Equal("default", provider.GetConfigurationValue("SiteWide", "Id", "SiteWideKey").Value);
            Assert.Equal("default", provider.GetConfigurationValues("SiteWide").Single().Value);
            Assert.Equal("default", provider.GetConfigurationValues("SiteWide", "Id").Single().Value);

            provider.SaveConfigurationValue("GlobalSetting", "SiteWide", "Id", "SiteWideKey", "global");
            // Once a GlobalSetting entry exists, it replaces the default in site-wide reads.
            Assert.Equal("global", provider.GetConfigurationValue("SiteWide", "Id", "SiteWideKey").Value);
            Assert.Equal("global", provider.GetConfigurationValues("SiteWide").Single().Value);
        }

        [Fact]
        public void RemoveLeavesTheDefault()
        {
            var provider = new WebConfigProvider(new FakeLogger(), FileWithDefault("Removal", "RemovalKey"), null);
            provider.SaveConfigurationValue("GlobalSetting", "Removal", "Id", "RemovalKey", "global");
            provider.SaveConfigurationValue("u1", "Removal", "Id", "RemovalKey", "user");

            // Removing u1's entry uncovers the global value.
            provider.RemoveConfigurationValue("u1", "Removal", "Id", "RemovalKey");
            Assert.Equal("global", provider.GetConfigurationValueForIdentity("u1", "Removal", "Id", "RemovalKey").Value);

            // The overload without an identity is expected to remove the GlobalSetting entry, so
            // u1 falls back to the default.
            provider.RemoveConfigurationValue("Removal", "Id", "RemovalKey");
            Assert.Equal("default", provider.GetConfigurationValueForIdentity("u1", "Removal", "Id", "RemovalKey").Value);
        }

        [Fact]
        public void OneInvalidEntryRefusesTheWholeBatch()
        {
            var files = new MemoryFileAccessor();
            var provider = new WebConfigProvider(new FakeLogger(), files, null);
            // The first entry is valid and the second has an empty owner, which is expected to
            // make the whole batch fail.
            var batch = new[]
            {
                new ConfigurationEntry { OwnerIdentityId = "GlobalSetting", ItemType = "Batch", ItemIdentifier = "Id", ItemKey = "BatchKey", Value = "saved?" },
                new ConfigurationEntry { OwnerIdentityId = "", ItemType = "Batch", ItemIdentifier = "Id", ItemKey = "BatchKey2", Value = "no owner" }
            };

            Assert.Throws<ArgumentException>(() => provider.SaveConfigurationValues(batch));
            // Nothing from the batch may have been kept: the valid first entry is not readable,
            // and no file is written, since the accessor started empty.
            Assert.Null(provider.GetConfigurationValue("Batch", "Id", "BatchKey"));
            Assert.False(files.FileExists("Configuration", "HmiConfiguration.json"));
        }

        /// <summary>
        /// Any key under Alarm Settings maps to Configuration.Alarms, ItemPriorityColors under
        /// ColorPalette maps to the same privilege, and IsCustomScript under Diagrams Settings maps
        /// to Tgml.AccessApplication. A key with no mapping is expected to return a
        /// "MissingPrivilegeMappingFor: " text naming the key rather than throw.
        /// </summary>
        [Theory]
        [InlineData("Web Application", "Alarm Settings", "AnyKey", "Configuration.Alarms")]
        [InlineData("Web Framework", "ColorPalette", "ItemPriorityColors", "Configuration.Alarms")]
        [InlineData("Web Application", "Diagrams Settings", "IsCustomScript", "Tgml.AccessApplication")]
        [InlineData("Web Framework", "ColorPalette", "Other", "MissingPrivilegeMappingFor: Other")]
        public void PrivilegeToSaveGlobalSetting(string itemType, string itemIdentifier, string itemKey, string privilege)
        {
            var provider = new WebConfigProvider(new FakeLogger(), new MemoryFileAccessor(), null);
            Assert.Equal(privilege, provider.GetRequiredPrivilegeToSaveGlobalConfigurationViaWeb(itemType, itemIdentifier, itemKey));
        }

        [Fact]
        public void LocalServerAddress_RelativeAndAbsoluteServiceSettings_AndTheJoinedPath()
        {
            var provider = new WebConfigProvider(new FakeLogger(), new MemoryFileAccessor(), null);
            provider.SaveConfigurationValue("GlobalSetting", "Web Framework", "Server", "LocalServerAddress", "http://plant:8080/");
            provider.SaveConfigurationValue("GlobalSetting", "Web Framework", "Server", "LocalServerAddress_alarms", "/alarms/");
            provider.SaveConfigurationValue("GlobalSetting", "Web Framework", "Server", "LocalServerAddress_trends", "http://historian:9000/trends/");
            var address = new LocalServerAddress(provider);

            Assert.Equal("http://plant:8080/alarms/", address.GetServiceAddress("alarms").ToString());
            Assert.Equal("http://historian:9000/trends/", address.GetServiceAddress("/trends/").ToString());
            // The extra path "/list" is appended after "alarms/" without a doubled slash.
            Assert.Equal("http://plant:8080/alarms/list", address.GetServiceAddress("alarms", "/list").ToString());
            // The data service path is expected under GarnovexDataService on the base address,
            // with or without a leading slash on the path.
            Assert.Equal("http://plant:8080/GarnovexDataService/events", provider.GetLocalSystemDataServiceAddress("/events"));
            Assert.Equal("http://plant:8080/GarnovexDataService/events", provider.GetLocalSystemDataServiceAddress("events"));
        }

        [Fact]
        public void ReadsOnTwoThreadsAtOnceSeeTheSavedValue()
        {
            var provider = new WebConfigProvider(new FakeLogger(), new MemoryFileAccessor(), null);
            // One batch saves 100 user entries, u0 to u99, plus one global entry, all with the
            // same key.
            provider.SaveConfigurationValues(Enumerable.Range(0, 100).Select(i => new ConfigurationEntry { OwnerIdentityId = "u" + i, ItemType = "Concurrent", ItemIdentifier = "Id", ItemKey = "ConcurrentKey", Value = "user" })
                .Concat(new[] { new ConfigurationEntry { OwnerIdentityId = "GlobalSetting", ItemType = "Concurrent", ItemIdentifier = "Id", ItemKey = "ConcurrentKey", Value = "global" } }));
            // A site-wide read must give "global" every time, and exactly one value, although 101
            // entries share the key.
            Action read = () =>
            {
                for (var i = 0; i < 2000; i++)
                {
                    Assert.Equal("global", provider.GetConfigurationValue("Concurrent", "Id", "ConcurrentKey").Value);
                    Assert.Equal("global", provider.GetConfigurationValues("Concurrent").Single().Value);
                }
            };

            // An assertion failing in either task surfaces from WaitAll as an AggregateException
            // and fails the test.
            Task.WaitAll(Task.Run(read), Task.Run(read));
        }
    }
}
