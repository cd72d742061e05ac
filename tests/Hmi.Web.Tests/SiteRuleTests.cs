/*
 * Saves global settings through Host, then reads each provider's JSON to check how it reads them.
 * The fixture is shared, so saved values stay in place for later tests.
 */
using System.Linq;
using Xunit;

namespace Hmi.Web.Tests
{
    /// <summary>
    /// Rules of the providers that read their settings and files through the site, run through the example host.
    /// </summary>
    [Collection("Site")]
    public class SiteRuleTests
    {
        private readonly SiteFixture _site;

        public SiteRuleTests(SiteFixture site)
        {
            _site = site;
        }

        private void SaveGlobal(string itemType, string itemIdentifier, string itemKey, string value)
        {
            // Values go into JSON strings unescaped, so they must not contain quotes. The call
            // must answer exactly "done".
            Assert.Equal("done", _site.Host.Run($"IWebConfigurationProvider.SaveConfigurationValue [\"GlobalSetting\",\"{itemType}\",\"{itemIdentifier}\",\"{itemKey}\",\"{value}\"]"));
        }

        private bool CustomScriptEnabled()
        {
            // Single throws unless exactly one application has the Id CustomScriptSetting.
            return (bool)_site.Json("IWebApplicationProvider.GetConfigurationApplications [\"operator\"]").Single(a => (string)a["Id"] == "CustomScriptSetting")["Enabled"];
        }

        [Fact]
        public void CustomScriptSettingIsEnabledByTrueAlone()
        {
            _site.SignIn("operator");
            SaveGlobal("Web Application", "Diagrams Settings", "IsCustomScript", "True");
            // Capitalized "True" leaves the setting disabled, and only lowercase "true" enables
            // it.
            Assert.False(CustomScriptEnabled());
            SaveGlobal("Web Application", "Diagrams Settings", "IsCustomScript", "true");
            Assert.True(CustomScriptEnabled());
        }

        [Fact]
        public void SecuritySettingsFallBackToTheirDefaults()
        {
            // A negative timeout and "yes" are invalid. The test expects a timeout of 1, standard
            // log-on on, Windows manual log-on off and no framing hosts.
            SaveGlobal("Web Application", "Shared Settings", "IdleTimeoutInMinutes", "-5");
            SaveGlobal("Web Application", "Shared Settings", "StandardUserAuthenticationEnabled", "yes");

            Assert.Equal(1, (int)_site.Json("IWebSecuritySettingsProvider.GetTimeoutSettings [false]")["WebSessionTimeout"]);
            var logOn = _site.Json("IWebSecuritySettingsProvider.GetLogOnSettings [false]");
            Assert.True((bool)logOn["StandardUserAuthenticationEnabled"]);
            Assert.False((bool)logOn["WindowsManuallyAuthenticationEnabled"]);
            Assert.Empty(_site.Json("IWebSecuritySettingsProvider.GetIntegrationSettings [false]")["HostsThatCanFrame"]);
        }

        [Fact]
        public void ResourceFilesAreFoundFromRegionToLanguageToNeutral()
        {
            // "fr-CA" has no file and resolves to Tags.fr.resx. "de" has no file at all and
            // resolves to Tags.resx.
            string Current(string locale) => (string)_site.Json($"IWebInternationalizationProvider.GetStringsForResourceSetAndLocale [\"Tags\",\"{locale}\"]")["Strings"].Single()["Value"];
            Assert.Equal("Courant", Current("fr-CA"));
            Assert.Equal("Current (neutral)", Current("de"));
        }
    }
}
