/*
 * Exception subclass that carries only a message; it adds no other state.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class UserNotLoggedInException : Exception
    {
        public UserNotLoggedInException(string message) : base(message) { }
    }
}
