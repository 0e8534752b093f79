/*
 * Exception subclass that carries only a message; it adds no other state.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class JwtTokenExpiredException : Exception
    {
        public JwtTokenExpiredException(string message) : base(message)
        {
        }
    }
}
