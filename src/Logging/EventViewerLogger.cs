/*
 * Writes each message as an Error entry to the Windows Application event log under one fixed
 * source name, whatever the message's real severity.
 */
using System.Diagnostics.CodeAnalysis;
using Framework.Dependencies;

namespace Hmi.Web.Logging
{
    [FactoryProductionTarget(typeof(IEventViewerLogger))]
    public class EventViewerLogger : IEventViewerLogger
    {
        public void Log(string message)
        {
            // A new EventLog is opened and disposed on every call, so nothing is held between
            // messages.
            using (var eventLog = new System.Diagnostics.EventLog("Application"))
            {
                eventLog.Source = "GarnovexWebHmi";
                eventLog.WriteEntry(message, System.Diagnostics.EventLogEntryType.Error);
            }
        }
    }
}
