/*
 * Transient error for a failed write of transferable parameters, wrapping the underlying cause as
 * its inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class WriteTransferableParametersException : TransientException
    {
        public WriteTransferableParametersException(string message, Exception innerException) : base(message, innerException) { }
    }
}
