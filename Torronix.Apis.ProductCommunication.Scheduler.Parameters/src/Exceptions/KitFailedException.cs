/*
 * Reports a failed kit operation with a message.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Parameters.Exceptions
{
    public class KitFailedException : Exception
    {
        public KitFailedException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Keeps the causing exception as InnerException, preserving its stack trace.
        /// </summary>
        public KitFailedException(string message, Exception ex) 
            : base(message, ex)
        {
            
        }
    }
}
