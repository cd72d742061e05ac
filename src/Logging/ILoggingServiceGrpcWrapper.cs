using Framework.Dependencies;
using Protobuf.Common;
using Protobuf.Logging;

namespace Hmi.Web.Logging
{
    /// <summary>
    /// Interface for a simple layer of encapsulation around the DMS LoggingService
    /// Provides easy mocking of the LoggingService
    /// </summary>
    [FactoryInterface(AllowMultipleTargets = false)]
    public interface ILoggingServiceGrpcWrapper
    {
        /// <summary>
        /// Calls the Log method in the DMS LoggingService
        /// </summary>
        /// <param name="request">LogEntry from the Protobuf schema</param>
        /// <returns>EmptyMessage from the Protobuf schema</returns>
        EmptyMessage Log(LogEntry request);
    }
}
