/*
 * Transient error for a failed write of unpackaged parameters, wrapping the underlying cause as
 * its inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class WriteUnpackagedParametersException : TransientException
    {
        public WriteUnpackagedParametersException(string message, Exception innerException) : base(message, innerException) { }
    }
}
