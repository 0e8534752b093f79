/*
 * Exception for text that does not name a declared enum member; it is marked serializable.
 */
using System;

namespace Torronix.Apis.VciService.Exceptions
{
    [Serializable]
    public class EnumDeserializationException : Exception
    {
        public EnumDeserializationException(string message) : base(message)
        {
        }
    }
}
