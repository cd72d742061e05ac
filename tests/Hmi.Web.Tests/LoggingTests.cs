/*
 * Checks the logger that forwards entries to a logging service and falls back to the event log.
 * With the service down, the first error writes two event-log messages: a backend-down notice and
 * the entry itself. Once the service is back, the next warning adds a single restored notice and
 * the one after adds nothing. The service then holds both warnings with their location.
 */
using Hmi.Web.Logging;
using Xunit;

namespace Hmi.Web.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void EventLogGetsTheDownNoticeAndTheMessage_ThenTheRestoredNoticeOnce()
        {
            var eventLog = new FakeEventViewerLogger();
            var service = new FakeLoggingService { Down = true };
            var logger = new WebLoggerGrpc(eventLog, service);

            logger.LogError("Test", "first");
            Assert.Equal(2, eventLog.Messages.Count);
            Assert.StartsWith("There has been an error connecting to the backend.", eventLog.Messages[0]);
            Assert.Contains("Details: first", eventLog.Messages[1]);

            service.Down = false;
            logger.LogWarning("Test", "second");
            logger.LogWarning("Test", "third");
            Assert.Equal(3, eventLog.Messages.Count);
            Assert.StartsWith("There is indication that the backend functionality has been restored.", eventLog.Messages[2]);
            Assert.Equal(2, service.Entries.Count);
            Assert.Equal("Test", service.Entries[0].Location);
        }
    }
}
