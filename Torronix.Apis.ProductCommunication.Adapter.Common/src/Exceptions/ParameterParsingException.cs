/*
 * Reports a parameter that could not be parsed; the two-argument form keeps the underlying parse
 * error as InnerException.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class ParameterParsingException : Exception
    {
        public ParameterParsingException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ParameterParsingException(string message) : base(message)
        {
        }
    }
}
