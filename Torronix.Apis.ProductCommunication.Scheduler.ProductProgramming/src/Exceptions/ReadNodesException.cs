/*
 * Transient error for a failed node read, wrapping its cause as the inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class ReadNodesException : TransientException
    {
        public ReadNodesException(string message, Exception innerException) : base(message, innerException) { }
    }
}
