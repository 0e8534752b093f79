/*
 * Exception for online storage failures; its constructors only forward to Exception, and one
 * property holds another exception.
 */
using System;

namespace Torronix.ApciPlus.ApciOnlineStorage
{
    /// \globals ApciOnlineStorage
    public class ApciOnlineException:Exception
    {
        public ApciOnlineException()
        {
        }

        public ApciOnlineException(string message)
           : base(message)
        {
        }

        public ApciOnlineException(string message, Exception innerException)
           : base(message, innerException)
        {
        }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned, and it is independent of
        /// InnerException.
        /// </summary>
        public Exception OnlineException { get; set; }
    }

}
