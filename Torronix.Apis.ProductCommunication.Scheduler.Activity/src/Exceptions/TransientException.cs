using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An error that may not occur again when the operation is retried.
    /// </summary>
    public class TransientException : Exception
    {
        public TransientException(string message) : base(message)
        {
        }

        public TransientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
