using System;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions
{
    /// <summary>
    /// An exception to be thrown when the protocols of the product could not be detected.
    /// </summary>
    public class ArchitectureDetectionException : Exception
    {
        public ArchitectureDetectionException(string message) : base(message)
        {
        }

        public ArchitectureDetectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
