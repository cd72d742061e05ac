namespace Hmi.Web.Configuration.Models
{
    /// <summary>
    /// Represents the SourceId and Source Type for each alarm
    /// </summary>
    public class AlarmConfigurationEntry
    {
        /// <summary>
        /// Represents the alarm source id
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Represents the type of source alarm
        /// </summary>
        public string SourceType { get; set; }

        /// <summary>
        /// Represents the start of the time window that is being ignored/shelved
        /// </summary>
        public string StartDateTime { get; set; }

        /// <summary>
        /// Represents the end of the time window that is being ignored/shelved
        /// </summary>
        public string EndDateTime { get; set; }

        /// <summary>
        /// Represents whether the alarm is currently being shelved or not
        /// </summary>
        public string IsShelved { get; set; }

        /// <summary>
        /// Represents the userId of the user who shelved/ignored the alarm
        /// </summary>
        public string UserId { get; set; }
    }
}
