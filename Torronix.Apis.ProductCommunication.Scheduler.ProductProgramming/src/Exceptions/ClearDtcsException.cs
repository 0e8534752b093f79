/*
 * Error for failed DTC clearing; it derives from plain Exception, so it is marked neither
 * transient nor permanent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class ClearDtcsException : Exception
    {
        public ClearDtcsException(string message, Exception innerException) : base(message, innerException) { }
    }
}
