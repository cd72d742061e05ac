using Framework.Dependencies;

namespace Hmi.Web.Configuration.Interfaces
{
    /// <summary>
    /// Wrapper around HttpContext.Current which allows for mocking in unit tests
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    public interface ICurrentHttpContext
    {
        /// <summary>
        /// Gets the root path.
        /// </summary>
        /// <returns>Path to the root directory of the current site</returns>
        string GetRootPath();
    }
}
