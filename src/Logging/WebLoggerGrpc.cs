/*
 * Implements IWebLogger by building a one-line text message and sending it at the matching level
 * to the logging service over gRPC. When the call fails with an RpcException, the message goes to
 * the Windows event log instead, and the instance records that gRPC is down. The next successful
 * send flips that flag back and writes a restored notice to the event log. Each public Log method
 * is a thin overload that feeds the single private Log method.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Framework.Dependencies;
using Framework.Web.Types.Logging;
using Grpc.Core;
using Hmi.Web.Properties;
using Protobuf.Logging;

namespace Hmi.Web.Logging
{
    [FactoryProductionTarget(typeof(IWebLogger))]
    public class WebLoggerGrpc : IWebLogger
    {
        /// <summary>
        /// The default constructor resolves both collaborators from ObjectFactory.
        /// </summary>
        public WebLoggerGrpc() : this(ObjectFactory.Resolve<IEventViewerLogger>(), ObjectFactory.Resolve<ILoggingServiceGrpcWrapper>())
        {
        }

        /// <summary>
        /// The arguments are stored without null checks.
        /// </summary>
        public WebLoggerGrpc(IEventViewerLogger eventViewerLogger, ILoggingServiceGrpcWrapper grpcLoggingService)
        {
            _eventViewerLogger = eventViewerLogger;
            _grpcLoggingService = grpcLoggingService;
        }

        /// <summary>
        /// Builds a message such as "Server: HOST | Process Id: 42 | Details: text  Extended
        /// Information: x  Exception: ..." and sends it. Extended information and exception parts
        /// are appended only when they are given.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Protobuf.Logging.LogEntry.set_Message(System.String)", Justification = "We don't want this translated so this does not need ot be in a resx file")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Hmi.Web.Mappings.LoggingMapper.CreateLogEntry(Protobuf.Logging.LoggingLevel,System.String,System.String)", Justification = "We don't want this translated so this does not need ot be in a resx file")]
        private void Log(LoggingLevel loggingLevel, string category, string details, string extendedInformation = null, Exception exception = null)
        {
            // The builder is created outside the try so that both catch blocks can write whatever
            // text was assembled before a failure.
            var messageBuilder = new StringBuilder();

            try
            {
                messageBuilder.Append("Server: " + Environment.MachineName);
                messageBuilder.Append(" | ");
                using (var process = Process.GetCurrentProcess())
                {
                    messageBuilder.Append($"Process Id: {process.Id}");
                }
                messageBuilder.Append(" | ");
                messageBuilder.Append("Details: " + details);

                if (extendedInformation != null)
                {
                    messageBuilder.Append("  Extended Information: " + extendedInformation);
                }

                if (exception != null)
                {
                    messageBuilder.Append($"  Exception: {exception}");
                }

                // The category becomes the entry's Location, with null sent as an empty string,
                // and the timestamp is the current UTC time in ticks.
                _grpcLoggingService.Log(new LogEntry
                {
                    Message = messageBuilder.ToString(),
                    Level = loggingLevel,
                    Location = category ?? string.Empty,
                    TimestampTicksUtc = DateTime.UtcNow.Ticks
                });

                // The flag starts true, so the restored notice is written only after a failure was
                // recorded on this same instance.
                if (_grpcWorking == false)
                {
                    _grpcWorking = true;
                    _eventViewerLogger.Log(Resources.GrpcRestored);
                }
            }
            catch (RpcException)
            {
                // GRPC is down, log to Windows
                _grpcWorking = false;
                // An RpcException is swallowed, not rethrown, and each failed send writes two
                // event log entries: the down notice and the message itself.
                _eventViewerLogger.Log(Resources.GrpcDown);
                _eventViewerLogger.Log($"{messageBuilder}");
            }
            catch (Exception)
            {
                // Any other failure still records the message in the event log and is then
                // rethrown to the caller.
                _eventViewerLogger.Log($"{messageBuilder}");
                throw;
            }
        }

        private bool _grpcWorking = true;
        private string _location = string.Empty;

        private readonly IEventViewerLogger _eventViewerLogger;
        private readonly ILoggingServiceGrpcWrapper _grpcLoggingService;

        public void SetLocation(string location)
        {
            _location = location;
        }

        public void LogAudit(string category, string details)
        {
            Log(LoggingLevel.Audit, category, details);
        }

        public void LogAudit(string category, string details, string extendedInformation)
        {
            Log(LoggingLevel.Audit, category, details, extendedInformation);
        }

        /// <summary>
        /// Debug messages are sent with LoggingLevel.Audit, the same level that LogAudit uses.
        /// </summary>
        public void LogDebug(string category, string details)
        {
            Log(LoggingLevel.Audit, category, details);
        }

        public void LogDebug(string category, string details, string extendedInformation)
        {
            Log(LoggingLevel.Audit, category, details, extendedInformation);
        }

        /// <summary>
        /// Exception overloads pass null for the extended information, so only the exception text
        /// is appended.
        /// </summary>
        public void LogDebug(string category, string details, Exception exception)
        {
            Log(LoggingLevel.Audit, category, details, null, exception);
        }

        /// <summary>
        /// Information, Warning and Error overloads each map straight to the level of the same
        /// name.
        /// </summary>
        public void LogInformation(string category, string details)
        {
            Log(LoggingLevel.Information, category, details);
        }

        public void LogInformation(string category, string details, string extendedInformation)
        {
            Log(LoggingLevel.Information, category, details, extendedInformation);
        }

        public void LogInformation(string category, string details, Exception exception)
        {
            Log(LoggingLevel.Information, category, details, null, exception);
        }

        public void LogWarning(string category, string details)
        {
            Log(LoggingLevel.Warning, category, details);
        }

        public void LogWarning(string category, string details, string extendedInformation)
        {
            Log(LoggingLevel.Warning, category, details, extendedInformation);
        }

        public void LogWarning(string category, string details, Exception exception)
        {
            Log(LoggingLevel.Warning, category, details, null, exception);
        }

        public void LogError(string category, string details)
        {
            Log(LoggingLevel.Error, category, details);
        }

        public void LogError(string category, string details, string extendedInformation)
        {
            Log(LoggingLevel.Error, category, details, extendedInformation);
        }

        public void LogError(string category, string details, Exception exception)
        {
            Log(LoggingLevel.Error, category, details, null, exception);
        }
    }
}
