/*
 * Exception subclass that carries only a message; it adds no other state.
 */
using System;

namespace Torronix.Apis.Security.Exceptions
{
    public class QueryStringParsingException : Exception
    {
        public QueryStringParsingException(string message) : base(message) { }
    }
}
