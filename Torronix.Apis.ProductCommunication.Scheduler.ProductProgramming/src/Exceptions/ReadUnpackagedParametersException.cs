/*
 * Transient error for a failed read of unpackaged parameters, wrapping the underlying cause as its
 * inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class ReadUnpackagedParametersException : TransientException
    {
        public ReadUnpackagedParametersException(string message, Exception innerException) : base(message, innerException) { }
    }
}
