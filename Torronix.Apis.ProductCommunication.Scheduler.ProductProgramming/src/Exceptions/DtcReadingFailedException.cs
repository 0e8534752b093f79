/*
 * Transient error for a failed DTC read, wrapping the underlying cause as its inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class DtcReadingFailedException : TransientException
    {
        public DtcReadingFailedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
