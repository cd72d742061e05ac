/*
 * Pairs each content application with a fixed GUID and with a string keyword, and converts a GUID
 * into its keyword. The string overload of GetApplicationName checks and parses its input, then
 * hands the Guid to the other overload. That overload compares the Guid against each constant in
 * turn and returns the matching keyword, or an empty string when none match.
 */
using System;

namespace Hmi.Web.Library
{
    public static class LibraryContentType
    {
        /// <summary>
        /// Internally we use the GUIDs to identify the application that handles a content type.
        /// </summary>
        public static readonly Guid Sample = new Guid("FC3ABCDD-DF82-482A-8F9D-141DBA5CBE6F");
        /// <summary>
        /// Each GUID is compared by value in GetApplicationName, so a new content type needs both a
        /// GUID here and a branch there.
        /// </summary>
        public static readonly Guid Dashboard = new Guid("DA54B0AD-1133-452F-8FBF-6969FFC3F27D");
        public static readonly Guid Diagrams = new Guid("D1A34A11-928A-9481-AF3F-FD9FCA9F3431");
        public static readonly Guid RealTimeTrend = new Guid("7336DA54-C485-44CF-8800-A3FAD11A135D");
        public static readonly Guid AlarmViewer = new Guid("A1A4175B-08EF-43EC-92F4-3EC45B809979");
        public static readonly Guid WebReporter = new Guid("4ED04155-602C-4BED-9FA5-EDB97C581EB8");
        /// <summary>
        /// This field ends in Id, unlike the others, but it is paired with BasicReportsName just
        /// the same.
        /// </summary>
        public static readonly Guid BasicReportsId = new Guid("34DA3858-E498-450B-A6BC-88B743929C89");

        /// <summary>
        /// Externally though we accept a string keyword for the application name.
        /// </summary>
        public static readonly string SampleName = "Sample";
        public static readonly string DashboardName = "Dashboard";
        public static readonly string DiagramsName = "Diagrams";
        /// <summary>
        /// The returned keyword is this exact text, with a lowercase t in "time", even though the
        /// field name capitalizes it.
        /// </summary>
        public static readonly string RealTimeTrendName = "RealtimeTrend";
        public static readonly string AlarmViewerName = "AlarmViewer";
        public static readonly string WebReporterName = "WebReporter";
        public static readonly string BasicReportsName = "BasicReports";

        /// <summary>
        /// Maps a GUID to a content type and returns the keyword for the application (string).
        /// Ex: 1234567890 --> "Sample"
        /// </summary>
        public static string GetApplicationName(Guid applicationId)
        {
            // An unknown GUID falls through every branch and returns this empty string rather than
            // throwing; WebLibraryProvider.GetApplicationName tests for it and logs the miss.
            var applicationName = string.Empty;

            // The first match wins; for example the Dashboard GUID
            // "DA54B0AD-1133-452F-8FBF-6969FFC3F27D" skips the Sample test and returns
            // "Dashboard".
            if (applicationId == Sample)
            { applicationName = SampleName; }
            else if (applicationId == Dashboard)
            { applicationName = DashboardName; }
            else if (applicationId == Diagrams)
            { applicationName = DiagramsName; }
            else if (applicationId == RealTimeTrend)
            { applicationName = RealTimeTrendName; }
            else if (applicationId == AlarmViewer)
            { applicationName = AlarmViewerName; }
            else if (applicationId == WebReporter)
            { applicationName = WebReporterName; }
            else if (applicationId == BasicReportsId)
            { applicationName = BasicReportsName; }

            return applicationName;
        }

        /// <summary>
        /// Turns text into a Guid before the lookup, so callers can pass the id in any layout
        /// Guid.TryParse accepts, such as with or without hyphens or braces.
        /// </summary>
        public static string GetApplicationName(string applicationId)
        {
            // Null and empty text both raise ArgumentNullException, whereas text that is present
            // but not a GUID raises ArgumentException below.
            if (string.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException(nameof(applicationId));
            }

            Guid parsedApplicationId;

            if (!Guid.TryParse(applicationId, out parsedApplicationId))
            {
                throw new ArgumentException("The applicationId must be a GUID, but was not: " + applicationId, nameof(applicationId));
            }

            // A well-formed GUID that matches no constant still returns the empty string rather
            // than an error.
            return GetApplicationName(parsedApplicationId);
        }
    }
}
