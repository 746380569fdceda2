/*
 * A log4net appender that renders each logging event with its layout and passes the text to
 * UiLogHandler's static event.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace UiLog
{
    public class UiLogAppender : log4net.Appender.AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            string logMessage = base.RenderLoggingEvent(loggingEvent);
            UiLogHandler.OnNewLogEvent(logMessage);
        }
    }
}
