/*
 * Transient error for a failed read of transferable parameters, wrapping the underlying cause as
 * its inner exception.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using Activity.Exceptions;
    using System;
    public class ReadTransferableParametersException : TransientException
    {
        public ReadTransferableParametersException(string message, Exception innerException) : base(message, innerException) { }
    }
}
