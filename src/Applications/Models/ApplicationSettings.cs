/*
 * One menu application entry as stored in the settings file; the mapper copies every property
 * unchanged into FrameworkApplication.
 */
namespace Hmi.Web.Applications.Models
{
    public class ApplicationSettings
    {
    #pragma warning disable CS1591
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string ResourceSet { get; set; }

        public string Target { get; set; }

        public string Href { get; set; }

        /// <summary>
        /// A blank value means the provider shows the entry regardless of the user's privileges.
        /// </summary>
        public string RequiredPrivilege { get; set; }

        public bool Enabled { get; set; }

        public int Order { get; set; }

        public bool IsFactoryApplication { get; set; }

        public string LicenseFeature { get; set; }
        #pragma warning restore CS1591
    }
}
