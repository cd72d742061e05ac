/*
 * Sends a LogEntry to the remote LoggingService "Log" method through a generic gRPC client over a
 * shared client channel singleton, and returns the service's empty reply.
 */
using Framework.Dependencies;
using GenericGrpcStandard.Client;
using GenericGrpcStandard.Interfaces;
using Hmi.Web.Communications;
using Protobuf.Common;
using Protobuf.Logging;

namespace Hmi.Web.Logging
{
    [FactoryProductionTarget(typeof(ILoggingServiceGrpcWrapper))]
    public class LoggingServiceGrpcWrapper : ILoggingServiceGrpcWrapper
    {
        /// <summary>
        /// The default constructor creates a new GenericClient for each wrapper.
        /// </summary>
        public LoggingServiceGrpcWrapper() : this(new GenericClient())
        {
        }

        public LoggingServiceGrpcWrapper(IGenericClient genericClient)
        {
            _genericClient = genericClient;
        }

        public EmptyMessage Log(LogEntry request)
        {
            // The channel is read from the singleton on each call rather than being held in a
            // field.
            return _genericClient.Invoke<LogEntry, EmptyMessage>(GarnovexWebServiceClientChannel.Instance.ClientChannel,
                "LoggingService", "Log", request);
        }

        private readonly IGenericClient _genericClient;
    }
}
