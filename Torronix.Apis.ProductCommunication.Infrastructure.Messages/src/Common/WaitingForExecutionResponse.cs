using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response to tell the client that we are waiting for our turn to execute
    /// </summary>
    internal class WaitingForExecutionResponse : ResponseBase
    {
    }
}
