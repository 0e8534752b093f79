/*
 * Reports a missing parameter; it derives directly from Exception, so no handler for another
 * adapter error type will catch it.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class MissingParameterException : Exception
    {
        public MissingParameterException(string message) : base(message)
        {
        }

        public MissingParameterException(string message, Exception ex) : base(message, ex)
        {
            
        }
    }
}
