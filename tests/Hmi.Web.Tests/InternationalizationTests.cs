/*
 * Checks the internationalization and time zone providers directly, with no site running. The
 * first test backs the provider with an in-memory file store that lists only English and French.
 * It expects every save of an unlisted language, an unknown culture or a currency symbol the
 * provider does not accept to throw, with no configuration file written. The second test points
 * the process time zone at a named zone and reads it back through the time zone provider.
 */
using System;
using Hmi.Web.Configuration;
using Hmi.Web.Internationalization;
using Xunit;

namespace Hmi.Web.Tests
{
    public class InternationalizationTests
    {
        [Fact]
        public void UnknownLanguageRegionOrCurrencySymbolIsRefused()
        {
            var files = new MemoryFileAccessor();
            // The language list is a JSON array of specifiers; "de" is absent here, so it counts
            // as unknown even though it is a real culture.
            files.WriteAllText("I18N", "languages.json", "[\"en\",\"fr\"]");
            var provider = new WebInternationalizationProvider(new FakeLogger(), files, new WebConfigProvider(new FakeLogger(), files, null));

            Assert.Throws<ArgumentOutOfRangeException>(() => provider.SaveUserLanguageSettings("u1", "de"));
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.SaveSystemLanguageSettings("xx"));
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.SaveUserRegionalSettings("u1", "zz-ZZ"));
            // Here the culture is known and only the symbol text is refused; the next line pairs a
            // usable symbol with an unknown culture, so each half is checked on its own.
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.SaveSystemRegionalSettings("fr-FR", "no symbol"));
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.SaveSystemRegionalSettings("zz-ZZ", "€"));
            // The refusals happen before anything is stored, so no configuration file appears in
            // the memory store.
            Assert.False(files.FileExists("Configuration", "HmiConfiguration.json"));
        }

        [Fact]
        public void LocalZoneGivenAsAnIanaIdIsTheCurrentZone()
        {
            // TZ is process-wide, so its old value is kept and put back in finally. The cached
            // zone data is cleared both times so that the local zone is rebuilt from the variable.
            var tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Paris");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var zone = new WebTimeZoneProvider().GetCurrentTimeZone("en");
                Assert.Equal("Europe/Paris", zone.IanaTimeZoneName);
                Assert.Equal("CET", zone.StandardName);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
