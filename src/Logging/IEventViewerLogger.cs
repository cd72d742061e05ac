using Framework.Dependencies;

namespace Hmi.Web.Logging
{
    /// <summary>
    /// Interface to allow for direct logging to the Event Viewer
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    public interface IEventViewerLogger
    {
        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Log(string message);
    }
}
