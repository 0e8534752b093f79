using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response that indicates that a response has an error attached to it
    /// </summary>
    internal class ErrorResponse : ResponseBase
    {
        /// <summary>
        /// Error response used internally; the exception is stored as given, even when null.
        /// </summary>
        public Exception Error { get; }

        public ErrorResponse(Exception error)
        {
            Error = error;

        }
    }
}
