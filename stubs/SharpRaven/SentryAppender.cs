// Stand-in for SharpRaven.Log4Net's appender (the package is not served here): sends each logging
// event it gets to Sentry through a RavenClient.
using log4net.Appender;
using log4net.Core;

namespace SharpRaven.Log4Net
{
    public class SentryAppender : AppenderSkeleton
    {
        public string DSN { get; set; }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var message = loggingEvent.RenderedMessage;
            if (loggingEvent.ExceptionObject != null)
            {
                message += "\n" + loggingEvent.ExceptionObject;
            }

            new RavenClient(DSN).Capture(new Data.SentryEvent(message)
            {
                Level = loggingEvent.Level.Name.ToLowerInvariant(),
                Logger = loggingEvent.LoggerName
            });
        }
    }
}
