using System;
using System.Collections.Generic;
using Framework.Dependencies;
using Framework.Web.Types.Internationalization;
using TimeZoneConverter;
using TimeZoneNames;

namespace Hmi.Web.Internationalization
{
    [FactoryProductionTarget(typeof(IWebTimeZoneProvider))]
    public class WebTimeZoneProvider : IWebTimeZoneProvider
    {
        public IanaTimeZone GetCurrentTimeZone(string language)
        {
            // This throws when the local Windows zone has no IANA mapping.
            if (!TZConvert.TryWindowsToIana(TimeZoneInfo.Local.Id, out string currentTimeZoneId))
            {
                throw new ArgumentException($"Could not find IANA time zone corresponding to the Windows time zone '{TimeZoneInfo.Local.Id}'.");
            }

            // The names are localized for the given language.
            var names = TZNames.GetNamesForTimeZone(currentTimeZoneId, language);

            return new IanaTimeZone
            {
                IanaTimeZoneName = currentTimeZoneId,
                GenericName = names.Generic,
                StandardName = names.Standard,
                DaylightName = names.Daylight
            };
        }

        public IReadOnlyCollection<IanaTimeZone> GetTimeZones(string language)
        {
            var timeZones = new List<IanaTimeZone>();

            // This produces one entry for every IANA name the converter knows, listed in the
            // converter's order with no sorting.
            foreach (var ianaTimeZoneName in TZConvert.KnownIanaTimeZoneNames)
            {
                var names = TZNames.GetNamesForTimeZone(ianaTimeZoneName, language);

                var timeZone = new IanaTimeZone
                {
                    IanaTimeZoneName = ianaTimeZoneName,
                    GenericName = names.Generic,
                    StandardName = names.Standard,
                    DaylightName = names.Daylight
                };

                timeZones.Add(timeZone);
            }

            return timeZones;
        }    
    }
}
