/*
 * Exception type with a message, an optional inner exception, and error code, category and
 * description values that only this assembly can set.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    /// <summary>
    /// Signifies an SOAP inner exception from NAMS. These should never make it to the service consumer.
    /// </summary>
    /// <seealso cref="Exception" />
    public class NamsClientException : Exception
    {
        public NamsClientException(string message) : base(message)
        {
        }

        public NamsClientException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The internal setter leaves these values read-only to callers outside the assembly.
        /// </summary>
        public int ErrorCode { get; internal set; }
        public string Category { get; internal set; }
        public string Description { get; internal set; }
    }
}
