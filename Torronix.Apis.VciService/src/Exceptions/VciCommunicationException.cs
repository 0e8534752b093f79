/*
 * Plain exception type that carries only a message and adds no other data.
 */
using System;

namespace Torronix.Apis.VciService.Exceptions
{
    public class VciCommunicationException : Exception
    {
        public VciCommunicationException(string message) : base(message)
        {
        }
    }
}
