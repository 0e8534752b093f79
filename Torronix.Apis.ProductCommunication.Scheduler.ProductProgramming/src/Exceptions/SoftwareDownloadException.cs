/*
 * Transient error for a failed software download, passing its message and inner cause to
 * TransientException.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions
{
    using System;
    using Activity.Exceptions;

    public class SoftwareDownloadException : TransientException
    {
        public SoftwareDownloadException(string message, Exception innerException) : base(message, innerException) { }
    }
}
