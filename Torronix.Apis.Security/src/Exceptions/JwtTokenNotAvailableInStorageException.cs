/*
 * Exception subclass that carries only a message and has no inner-exception constructor.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class JwtTokenNotAvailableInStorageException : Exception
    {
        public JwtTokenNotAvailableInStorageException(string message) : base(message)
        {
        }
    }
}
