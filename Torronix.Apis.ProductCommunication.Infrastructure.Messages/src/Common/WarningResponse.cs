using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response that indicates that a response has an warning attached to it
    /// </summary>
    public class WarningResponse : ResponseBase
    {
        /// <summary>
        /// Warning response in which the exception is informational and stored as given.
        /// </summary>
        public Exception Error { get; }

        public WarningResponse(Exception error)
        {
            Error = error;

        }
    }
}
