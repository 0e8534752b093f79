using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response that indicates a response has completed.
    /// </summary>
    internal class CompletedResponse : ResponseBase
    {
    }
}
