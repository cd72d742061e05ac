/*
 * Configuration application entry that inherits every regular application setting and adds four
 * configuration-specific values. The mapper copies all of these unchanged into
 * FrameworkConfigurationApplication.
 */
using System.Diagnostics.CodeAnalysis;

namespace Hmi.Web.Applications.Models
{
    public class ConfigurationApplicationSettings : ApplicationSettings
    {
        public bool IsSettingComponent { get; set; }

#pragma warning disable CS1658
#pragma warning disable CS1591
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "I'm copying the Framework DTO for easy mapping which also suppresses this")]
        public string ContentUri { get; set; }
#pragma warning restore CS1591
#pragma warning restore CS1658

        public string FolderKey { get; set; }

        public string FolderResourceSet { get; set; }
    }
}
