/*
 * Reports a failure while reading parameters, as a separate type from parsing failures so callers
 * can handle the two apart.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ParameterReaderException : Exception
    {
        public ParameterReaderException(string message) : base(message)
        {
        }

        public ParameterReaderException(string message, Exception ex) : base(message, ex)
        {
            
        }
    }
}
