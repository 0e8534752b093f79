/*
 * Plain exception type that passes its message to Exception and adds nothing else.
 */
using System;

namespace Torronix.Apis.VciService.Exceptions
{
    public class VciDiscoveryException : Exception
    {
        public VciDiscoveryException(string message) : base(message)
        {
        }
    }
}
