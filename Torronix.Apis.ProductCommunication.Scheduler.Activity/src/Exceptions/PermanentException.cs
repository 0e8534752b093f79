using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An error that will occur again when the operation is retried.
    /// </summary>
    public class PermanentException : Exception
    {
        public PermanentException(string message) : base(message)
        {
        }

        public PermanentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
