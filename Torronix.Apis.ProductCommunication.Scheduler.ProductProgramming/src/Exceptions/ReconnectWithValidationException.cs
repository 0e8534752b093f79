/*
 * Error for a failed reconnect with validation; it derives from plain Exception, so it is neither
 * transient nor permanent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    public class ReconnectWithValidationException : Exception
    {
        public ReconnectWithValidationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
