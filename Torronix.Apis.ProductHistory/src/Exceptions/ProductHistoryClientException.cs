/*
 * Exception type that pairs a failure message with the exception that caused it.
 */
using System;

namespace Torronix.Apis.ProductHistory.Exceptions
{
    public class ProductHistoryClientException : Exception
    {
        /// <summary>
        /// The only constructor; both arguments go unchanged to Exception, exposed as Message and
        /// InnerException.
        /// </summary>
        public ProductHistoryClientException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
