// Small replacement for the TimeZoneNames package, which is not served. The names come from the
// system's time zone data through TimeZoneConverter; the language is not used, for want of the
// names' translations.
using System;
using TimeZoneConverter;

namespace TimeZoneNames
{
    public class TimeZoneValues
    {
        public string Generic { get; set; }
        public string Standard { get; set; }
        public string Daylight { get; set; }
    }

    public static class TZNames
    {
        public static TimeZoneValues GetNamesForTimeZone(string timeZoneId, string languageCode)
        {
            if (TZConvert.TryGetTimeZoneInfo(timeZoneId, out TimeZoneInfo zone))
            {
                return new TimeZoneValues { Generic = zone.DisplayName, Standard = zone.StandardName, Daylight = zone.DaylightName };
            }

            return new TimeZoneValues { Generic = timeZoneId, Standard = timeZoneId, Daylight = timeZoneId };
        }
    }
}
