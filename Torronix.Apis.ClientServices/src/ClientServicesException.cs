using System;

namespace Torronix.Apis.ClientServices
{
    /// <summary>
    /// Assigns the most top level, custom exception intended to handle IClientServices error cases
    /// </summary>
    public class ClientServicesException : Exception
    {
        /// <summary>
        /// Constructs a custom exception with a message
        /// </summary>
        /// <param name="message">The error mesage</param>
        public ClientServicesException(string message) : base(message) { }
        /// <summary>
        /// Constructs a custom exception with a message and inner exception
        /// </summary>
        /// <param name="message">The error main message</param>
        /// <param name="innerException">Some error cause exception</param>
        public ClientServicesException(string message, Exception innerException) : base(message, innerException) { }
    }
}
