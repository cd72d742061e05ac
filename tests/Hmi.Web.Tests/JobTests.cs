/*
 * Runs end-to-end checks against a shared running site. Each call goes through the site's host as
 * a text command: an interface- or class-qualified method name followed by a JSON array of
 * arguments. Answers come back as plain text ("done", "true", a password) or are parsed as JSON by
 * the fixture. All tests share one SiteFixture through the "Site" collection, so xUnit runs them
 * one after another and state written by one test stays for the others. Several tests sign a user
 * in first, so the calls run as that user.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Hmi.Web.Tests
{
    /// <summary>
    /// One short test a job, sent as typed commands through the example host.
    /// </summary>
    [Collection("Site")]
    public class JobTests
    {
        /// <summary>
        /// The Id that the operator's single team must carry; the Teams test compares against it.
        /// </summary>
        private const string GlobalTeamId = "410ba100-fe0a-42dc-920a-db345317bb44";
        /// <summary>
        /// Shared by every test in the collection; xUnit creates it once and passes it to each test
        /// instance.
        /// </summary>
        private readonly SiteFixture _site;

        public JobTests(SiteFixture site)
        {
            _site = site;
        }

        [Fact]
        public void Configuration_UserValueWinsForThatUserOnly_AndIsKeptInTheFile()
        {
            _site.SignIn("admin");
            // The first argument names whose value is saved: "GlobalSetting" stores the site-wide
            // value, and a user name stores one for that user only. The remaining strings are the
            // path to the setting and then its value.
            Assert.Equal("done", _site.Host.Run("IWebConfigurationProvider.SaveConfigurationValue [\"GlobalSetting\",\"Job Test\",\"Colors\",\"Primary\",\"blue\"]"));
            Assert.Equal("done", _site.Host.Run("IWebConfigurationProvider.SaveConfigurationValue [\"admin\",\"Job Test\",\"Colors\",\"Primary\",\"red\"]"));

            // Without an identity the global value comes back. Admin sees its own override, while
            // operator, who has none, falls back to the global blue.
            Assert.Equal("blue", (string)_site.Json("IWebConfigurationProvider.GetConfigurationValue [\"Job Test\",\"Colors\",\"Primary\"]")["Value"]);
            Assert.Equal("red", (string)_site.Json("IWebConfigurationProvider.GetConfigurationValueForIdentity [\"admin\",\"Job Test\",\"Colors\",\"Primary\"]")["Value"]);
            Assert.Equal("blue", (string)_site.Json("IWebConfigurationProvider.GetConfigurationValueForIdentity [\"operator\",\"Job Test\",\"Colors\",\"Primary\"]")["Value"]);
            // Both values sit side by side in the one configuration file under the Configuration
            // data folder, so the override does not replace the global entry.
            var file = File.ReadAllText(Path.Combine(_site.DataFolder("Configuration"), "HmiConfiguration.json"));
            Assert.Contains("\"red\"", file);
            Assert.Contains("\"blue\"", file);
        }

        [Fact]
        public void Entities_SavedEntityIsReadBack_AndGoneAfterDelete()
        {
            const string id = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";
            // The entity is a JSON object saved under a GUID id; the interpolated string doubles
            // its braces so they reach the command as single braces.
            Assert.Equal("done", _site.Host.Run($"IEntityAccessor.SaveEntity [\"{id}\", {{\"Name\":\"Pump\"}}]"));
            Assert.Equal("Pump", (string)_site.Json($"IEntityAccessor.GetEntity [\"{id}\"]")["Name"]);

            // Delete takes the entity's type as an assembly-qualified name, here JObject from
            // Newtonsoft.Json.
            Assert.Equal("done", _site.Host.Run($"IEntityAccessor.DeleteEntity [\"{id}\", \"Newtonsoft.Json.Linq.JObject, Newtonsoft.Json\"]"));
            // After delete, a read gives a JSON null rather than an error.
            Assert.Equal(JTokenType.Null, _site.Json($"IEntityAccessor.GetEntity [\"{id}\"]").Type);

            // An id with a directory separator names a file in the Entities folder itself.
            Assert.Equal("done", _site.Host.Run("IEntityAccessor.SaveEntity [\"plant/pump1\", {\"Name\":\"Pump\"}]"));
            Assert.Equal("Pump", (string)_site.Json("IEntityAccessor.GetEntity [\"plant/pump1\"]")["Name"]);
            // The file name is the type name, a dot, then the id with its slash turned into an
            // underscore, so "plant/pump1" lands as JObject.plant_pump1.json.
            Assert.True(File.Exists(Path.Combine(_site.DataFolder("Entities"), "JObject.plant_pump1.json")));
        }

        [Fact]
        public void ProductInformation_GivesNameAndCopyright()
        {
            // The call takes no arguments, so the command is the bare method name.
            var product = _site.Json("IWebProductInformationProvider.GetProductInformation");
            Assert.Equal("Power Operation", (string)product["ProductDisplayName"]);
            Assert.StartsWith("Copyright", (string)product["ProductCopyrightInformation"]);
        }

        [Fact]
        public void ApplicationMenu_LeavesOutApplicationsWhosePrivilegeTheUserLacks()
        {
            _site.SignIn("operator");
            // Applications are asked for by user name; operator lacks the privilege AlarmViewer
            // needs, so that entry is left out of the list.
            var ids = _site.Json("IWebApplicationProvider.GetApplications [\"operator\"]").Select(a => (string)a["Id"]).ToList();
            Assert.Contains("Diagrams", ids);
            Assert.DoesNotContain("AlarmViewer", ids);
        }

        [Fact]
        public void SignIn_ShippedUserIsValidWithItsPrivileges_WrongPasswordIsRefused()
        {
            // "Admin" differs in case from the shipped user name yet still signs in. The refused
            // call below uses lower case, so only the wrong password causes that refusal.
            var result = _site.Json("IWebAuthorizationProvider.GetWebUser [\"Admin\",\"admin-pass\"]");
            Assert.True((bool)result["IsValidUser"]);
            Assert.Contains("Settings.Security", result["AuthorizedUser"]["Privileges"].Values<string>());

            var refused = _site.Json("IWebAuthorizationProvider.GetWebUser [\"admin\",\"wrong\"]");
            Assert.False((bool)refused["IsValidUser"]);
            // A refusal reports the fixed code INVALID_CREDENTIALS in FailureMessage.
            Assert.Equal("INVALID_CREDENTIALS", (string)refused["FailureMessage"]);
        }

        [Fact]
        public void CurrentUser_IsFoundAgainByIdentityId()
        {
            _site.SignIn("operator");
            // With one argument, the user is looked up by identity id alone, with no password;
            // here it is the user already signed in.
            var result = _site.Json("IWebAuthorizationProvider.GetWebUser [\"operator\"]");
            Assert.True((bool)result["IsValidUser"]);
            Assert.Equal("Operator", (string)result["AuthorizedUser"]["DisplayName"]);

            // The platform does not support validation codes, so none signs a user in.
            var byCode = _site.Json("IWebAuthorizationProvider.GetWebUserByValidationCode [\"operator\",\"123456\"]");
            Assert.False((bool)byCode["IsValidUser"]);
        }

        [Fact]
        public void SessionPassword_IsTheUsersPassword()
        {
            _site.SignIn("operator");
            // The method is called on the concrete class, not an interface, and its plain-text
            // answer is the signed-in user's password.
            Assert.Equal("operator-pass", _site.Host.Run("WebAuthorizationProvider.GetCredentials [\"operator\"]"));
        }

        [Fact]
        public void SessionStore_SavedInformationIsReadBack_AndGoneAfterDelete()
        {
            const string id = "6a1f0b1e-8c1d-4a55-9d4e-111111111111";
            Assert.Equal("done", _site.Host.Run($"ISessionInformationProvider.SaveSessionInformation [\"{id}\",\"token\"]"));
            Assert.Equal("token", (string)_site.Json($"ISessionInformationProvider.GetSessionInformation [\"{id}\"]"));
            // Storage is one file per session, named by the id with a .session extension, in the
            // SessionInformation data folder; delete removes the file as well as the value.
            Assert.True(File.Exists(Path.Combine(_site.DataFolder("SessionInformation"), id + ".session")));

            Assert.Equal("done", _site.Host.Run($"ISessionInformationProvider.DeleteSessionInformation [\"{id}\"]"));
            Assert.Equal(JTokenType.Null, _site.Json($"ISessionInformationProvider.GetSessionInformation [\"{id}\"]").Type);
            Assert.False(File.Exists(Path.Combine(_site.DataFolder("SessionInformation"), id + ".session")));
        }

        [Fact]
        public void Logging_ErrorReachesTheLoggingService()
        {
            Assert.Equal("done", _site.Host.Run("IWebLogger.LogError [\"JobTest\",\"the pump stopped\"]"));
            // The service log carries the level and location first, then a "Details:" part holding
            // the message.
            Assert.Contains("Error JobTest ", _site.ServiceLog.ToString());
            Assert.Contains("Details: the pump stopped", _site.ServiceLog.ToString());
        }

        [Fact]
        public void Licensing_FeaturesAskedForAreActive()
        {
            // The features are passed as one array argument, hence the doubled brackets, and the
            // answer is one flag per feature in the same order.
            Assert.Equal(new[] { true, true }, _site.Json("IWebLicenseProvider.AreFeaturesActive [[\"Diagrams\",\"RealTimeTrend\"]]").Values<bool>());
        }

        [Fact]
        public void Teams_UsersTeamsHoldTheGlobalTeam()
        {
            _site.SignIn("operator");
            // The operator's team list must hold exactly one entry, the global team.
            var teams = _site.Json("IWebAuthorizationProvider.GetWebUser [\"operator\"]")["AuthorizedUser"]["Teams"];
            Assert.Equal(GlobalTeamId, (string)teams.Single()["Id"]);
            Assert.Equal("Global", (string)teams.Single()["Name"]);
        }

        [Fact]
        public void Internationalization_LanguagesUserSettingsAndResourceStrings()
        {
            var languages = _site.Json("IWebInternationalizationProvider.GetAvailableLanguages").Select(l => (string)l["LanguageSpecifier"]);
            // The languages are sorted before comparing, so the order the provider returns them in
            // does not matter.
            Assert.Equal(new[] { "de", "en", "es", "fr" }, languages.OrderBy(l => l));

            // Stored as admin's own setting and read back through the user settings.
            _site.Json("IWebInternationalizationProvider.SaveUserLanguageSettings [\"admin\",\"fr\"]");
            Assert.Equal("fr", (string)_site.Json("IWebInternationalizationProvider.GetUserSettings [\"admin\"]")["Language"]);

            // Resource strings come as key/value pairs from the named set for the given locale;
            // the French text for the key Current is checked.
            var strings = _site.Json("IWebInternationalizationProvider.GetStringsForResourceSetAndLocale [\"Tags\",\"fr\"]")["Strings"];
            Assert.Equal("Courant", (string)strings.Single(s => (string)s["Key"] == "Current")["Value"]);
        }

        [Fact]
        public void TimeZones_EveryZoneHasNames_AndTheCurrentZoneIsUtc()
        {
            var zones = _site.Json("IWebTimeZoneProvider.GetTimeZones [\"en\"]");
            // More than 300 zones shows the full zone list is returned, and each zone has a
            // non-empty standard name.
            Assert.True(zones.Count() > 300);
            Assert.All(zones, zone => Assert.False(string.IsNullOrEmpty((string)zone["StandardName"])));

            // The running site's current zone is UTC, given by its IANA id.
            Assert.Equal("Etc/UTC", (string)_site.Json("IWebTimeZoneProvider.GetCurrentTimeZone [\"en\"]")["IanaTimeZoneName"]);
        }

        [Fact]
        public void Library_FolderWithChildIsListedAsATreeWithTheOwnersPermissions()
        {
            _site.SignIn("operator");
            // Items are grouped by content type; the list call below asks for the same one.
            const string contentType = "7336DA54-C485-44CF-8800-A3FAD11A135D";
            var folder = Guid.NewGuid();
            var child = Guid.NewGuid();
            // The folder is saved together with its child in one call, nested under Children; the
            // answer is the text "true".
            Assert.Equal("true", _site.Host.Run("IWebLibraryProvider.SaveSingleLibraryItemAndChildren [{"
                + $"\"ItemId\":\"{folder}\",\"ContentType\":\"{contentType}\",\"ItemType\":\"Folder\",\"DisplayName\":\"Trends\",\"OwnerId\":\"operator\","
                + $"\"Children\":[{{\"ItemId\":\"{child}\",\"ParentId\":\"{folder}\",\"ContentType\":\"{contentType}\",\"DisplayName\":\"Feeder trend\",\"OwnerId\":\"operator\"}}]}}]"));

            // The result is a tree in which the child appears under its folder.
            var tree = _site.Json($"IWebLibraryProvider.GetLibraryItemList [\"{contentType}\",false,false]");
            var root = tree.Single(i => (Guid)i["ItemId"] == folder);
            Assert.Equal(child, (Guid)root["Children"].Single()["ItemId"]);
            // Operator owns both items, so the owner's permissions show on the folder and the
            // child alike.
            Assert.True((bool)root["Permissions"]["Edit"]);
            Assert.True((bool)root["Children"].Single()["Permissions"]["Delete"]);
        }

        [Fact]
        public void Selection_DevicesAsATree_TopicsInTranslatedGroups()
        {
            _site.SignIn("operator");
            // The user's language is set to French first, so topic names come back translated.
            _site.Json("IWebInternationalizationProvider.SaveUserLanguageSettings [\"operator\",\"fr\"]");
            var result = _site.Json("IWebSelectionProvider.GetDevicesAndTopics [\"fr\",false]");

            // Devices form nested groups by name: Plant1, then Substation1, then its two feeders
            // in name order.
            var plant1 = result["SortedDeviceGroups"].Single(g => (string)g["Name"] == "Plant1");
            var substation1 = plant1["Groups"].Single(g => (string)g["Name"] == "Substation1");
            Assert.Equal(new[] { "Feeder1", "Feeder2" }, substation1["Devices"].Select(d => (string)d["Name"]));
            // Topic groups are sorted by name. The first, Electrical, holds the translated topic
            // Courant, whose id stays Current and whose unit symbol is A.
            Assert.Equal(new[] { "Electrical", "Energy", "Status" }, result["SortedTopicGroups"].Select(g => (string)g["Name"]));
            var electrical = result["SortedTopicGroups"].First()["Topics"];
            Assert.Contains("Courant", electrical.Select(t => (string)t["TopicName"]));
            Assert.Equal("A", (string)electrical.Single(t => (string)t["TopicId"] == "Current")["UnitSymbol"]);
        }

        [Fact]
        public void SecuritySettings_SavedTimeoutIsReadBack()
        {
            // Timeout settings are passed as one JSON object, and the saved 45 is read back as an
            // integer.
            Assert.Equal("true", _site.Host.Run("IWebSecuritySettingsProvider.SaveTimeoutSettings [{\"WebSessionTimeout\":45}]"));
            Assert.Equal(45, (int)_site.Json("IWebSecuritySettingsProvider.GetTimeoutSettings")["WebSessionTimeout"]);
        }

        [Fact]
        public void WebEnvironment_HooksLetTheRequestThrough()
        {
            // A plain call that succeeds shows the site's request hooks let it through; the answer
            // is JSON text, so the team name keeps its quotes.
            Assert.Equal("\"Global\"", _site.Host.Run("IWebTeamProvider.GetGlobalTeamName"));
        }
    }
}
