/*
 * Raises ApciException with a message and an optional inner cause, both passed unchanged to the
 * base Exception.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ApciException : Exception
    {
        public ApciException(string message) : base(message)
        {
        }

        public ApciException(string message, Exception ex) : base(message, ex)
        {
            
        }
    }
}
