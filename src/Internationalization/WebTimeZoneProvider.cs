/*
 * Builds IANA time-zone descriptions with names localized for a requested language.
 * GetCurrentTimeZone resolves the machine's local zone to one IANA id, and GetTimeZones walks
 * every IANA id known to TimeZoneConverter. Both ask TimeZoneNames for the generic, standard and
 * daylight names of each id and copy them into new IanaTimeZone objects. No state is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Dependencies;
using Framework.Web.Types.Internationalization;
using TimeZoneConverter;
using TimeZoneNames;

namespace Hmi.Web.Internationalization
{
    [FactoryProductionTarget(typeof(IWebTimeZoneProvider))]
    public class WebTimeZoneProvider : IWebTimeZoneProvider
    {
        /// <summary>
        /// Returns a single zone for the local machine; the language only affects the display
        /// names, not which zone is chosen.
        /// </summary>
        public IanaTimeZone GetCurrentTimeZone(string language)
        {
            // A Windows zone is mapped to its IANA zone; a local id that is already an IANA id (Mono on
            // Linux) is used as it is. This throws when the local zone is neither.
            if (!TZConvert.TryWindowsToIana(TimeZoneInfo.Local.Id, out string currentTimeZoneId))
            {
                if (!TZConvert.KnownIanaTimeZoneNames.Contains(TimeZoneInfo.Local.Id))
                {
                    throw new ArgumentException($"Could not find IANA time zone corresponding to the Windows time zone '{TimeZoneInfo.Local.Id}'.");
                }

                currentTimeZoneId = TimeZoneInfo.Local.Id;
            }

            // The id is always an IANA id at this point, either mapped from Windows or taken as it
            // stands, so the name lookup works the same on both platforms.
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

            // One entry is produced per known IANA name, in the order TZConvert yields them, so
            // the result can be long and is rebuilt on every call.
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
