// Stand-in for SharpRaven's event data (the package is not served here).
using System;

namespace SharpRaven.Data
{
    public class SentryMessage
    {
        public SentryMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class SentryEvent
    {
        public SentryEvent(string message) : this(new SentryMessage(message))
        {
        }

        public SentryEvent(SentryMessage message)
        {
            Message = message;
        }

        public string EventId { get; } = Guid.NewGuid().ToString("N");

        public DateTime TimeStamp { get; } = DateTime.UtcNow;

        public SentryMessage Message { get; }

        /// <summary>
        /// Level is a string in this stub; SharpRaven types it as the ErrorLevel enum.
        /// </summary>
        public string Level { get; set; } = "error";

        public string Logger { get; set; } = "root";
    }
}
