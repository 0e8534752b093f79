/*
 * Exception for an invalid JWT token, carrying only a message.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class InvalidJwtTokenException : Exception
    {
        public InvalidJwtTokenException(string message) : base(message) { }
    }
}
