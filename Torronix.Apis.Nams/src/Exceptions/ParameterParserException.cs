/*
 * Exception for failures in parsing a parameter, with message-only and message-plus-cause
 * constructors.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    /// <summary>
    ///     Thrown when a parameter cannot be parsed
    /// </summary>
    public class ParameterParserException : Exception
    {
        public ParameterParserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying parse error as InnerException.
        /// </summary>
        public ParameterParserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
