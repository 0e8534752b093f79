/*
 * Reports a fingerprint analysis failure; an optional inner exception is kept as InnerException
 * through the base Exception constructor.
 */
using System;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions
{
    public class FingerprintException : Exception
    {
        public FingerprintException(string message) : base(message)
        {
        }

        public FingerprintException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
