/*
 * Wraps a JWT decoding failure, keeping the cause as inner exception.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class JwtTokenDecodingException : Exception
    {
        public JwtTokenDecodingException(string message, Exception innerException) : base(message, innerException) { }
    }
}
