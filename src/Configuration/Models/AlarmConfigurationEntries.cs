using System.Collections.Generic;

namespace Hmi.Web.Configuration.Models
{
    /// <summary>
    /// Holds a list of AlarmConfigurationEntries
    /// </summary>
    public class AlarmConfigurationEntries
    {
        /// <summary>
        /// A collection of alarm configurations
        /// </summary>
        public ICollection<AlarmConfigurationEntry> Entries { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AlarmConfigurationEntries()
        {
            // The list is created once and only exposed through a getter, so it is never null but
            // can still be filled.
            Entries = new List<AlarmConfigurationEntry>();
        }
    }
}
