/*
 * Exception for failures while parsing a product configuration response.
 */
using System;

namespace Torronix.Apis.Nams.Exceptions
{
    public class ProductConfigurationResponseParserException : Exception
    {
        public ProductConfigurationResponseParserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the original error as InnerException, so the cause survives the wrapping.
        /// </summary>
        public ProductConfigurationResponseParserException(string message, Exception innerException) : base(message,
            innerException)
        {
        }
    }
}
