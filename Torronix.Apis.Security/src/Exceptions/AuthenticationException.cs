/*
 * Exception subclass for authentication failures that carries only a message.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message) { }
    }
}
