using Framework.Web.Types.Configuration;
using System.Collections.Generic;

namespace Hmi.Web.Configuration.Models
{
    /// <summary>
    /// Hold a list of Configuration Entries
    /// </summary>
    public class ConfigurationEntries
    {
        /// <summary>
        /// A collection of configuration entries.
        /// </summary>
        public ICollection<ConfigurationEntry> Entries { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationEntries()
        {
            // Because there is no setter, Json.NET fills this existing list when deserializing
            // rather than replacing it.
            Entries = new List<ConfigurationEntry>();
        }
    }
}
