using Framework.Dependencies;
using Hmi.Web.Applications.Models;

namespace Hmi.Web.Applications.Interfaces
{
    /// <summary>
    /// Interface for the service that gets application settings persisted on the DMS
    /// </summary>
    [FactoryInterface(AllowMultipleTargets= false)]
    public interface IApplicationSettingsService
    {
        /// <summary>
        /// Gets the application settings bundle.
        /// </summary>
        /// <returns>A bundle of settings relating to the applications</returns>
        ApplicationSettingsBundle GetApplicationSettingsBundle();
    }
}
