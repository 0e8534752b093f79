/*
 * A response that carries one exception, set by the constructor, along with the identifier,
 * correlation id and times it inherits from ResponseBase. The error cannot change afterwards.
 */
using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Provides the recovery error response.
    /// </summary>
    public class RecoveryErrorResponse : ResponseBase
    {
        public Exception Error { get; }

        public RecoveryErrorResponse(Exception error)
        {
            Error = error;
        }
    }
}
