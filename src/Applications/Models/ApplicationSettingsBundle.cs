/*
 * Root object of the application menu settings file: the regular and configuration application
 * lists plus per-identity lists of the application Ids each identity may see.
 */
using System.Collections.Generic;

namespace Hmi.Web.Applications.Models
{
    public class ApplicationSettingsBundle
    {
        public IEnumerable<ApplicationSettings> ApplicationsSettings { get; set; }

        public IEnumerable<ConfigurationApplicationSettings> ConfigurationApplicationsSettings { get; set; }

        public IEnumerable<ApplicationsForId> ApplicationsForId { get; set; }

        public IEnumerable<ConfigurationApplicationsForId> ConfigurationApplicationsForId { get; set; }

        /// <summary>
        /// Starts every collection empty, so a bundle built here, as for an empty or unparsable
        /// file, exposes no null lists.
        /// </summary>
        public ApplicationSettingsBundle()
        {
            ApplicationsSettings = new List<ApplicationSettings>();
            ConfigurationApplicationsSettings = new List<ConfigurationApplicationSettings>();
            ApplicationsForId = new List<ApplicationsForId>();
            ConfigurationApplicationsForId = new List<ConfigurationApplicationsForId>();
        }
    }
}
