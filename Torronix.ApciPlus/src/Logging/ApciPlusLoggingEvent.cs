/*
 * Holds one log entry: the logger name, the message object and a timestamp in ticks. The
 * two-argument constructor stamps the entry with DateTime.Now.Ticks, which is local time in
 * 100-nanosecond units. The three-argument constructor keeps a timestamp the caller supplies. The
 * setters are internal, so only code in this assembly can change an entry after it is built.
 */
namespace Torronix.ApciPlus.Logging
{
    using System;

    internal class ApciPlusLoggingEvent
    {
        private string loggerName;
        private object message;
        private long timeStamp;

        public ApciPlusLoggingEvent(string loggerName, object message)
        {
            this.loggerName = loggerName;
            this.message = message;
            this.timeStamp = DateTime.Now.Ticks;
        }

        public ApciPlusLoggingEvent(string loggerName, object message, long timeStamp)
        {
            this.loggerName = loggerName;
            this.message = message;
            this.timeStamp = timeStamp;
        }

        public string LoggerName
        {
            get { return this.loggerName; }
            internal set { this.loggerName = value; }
        }

        public long TimeStamp
        {
            get { return this.timeStamp; }
            internal set { this.timeStamp = value; }
        }

        public object MessageObject
        {
            get { return this.message; }
            internal set { this.message = value; }
        }
    }
}
