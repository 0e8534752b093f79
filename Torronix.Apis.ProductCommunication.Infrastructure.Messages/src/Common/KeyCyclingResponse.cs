namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Response that indicates that a key cycling is requested.
    /// </summary>
    public sealed class KeyCyclingResponse : ResponseBase
    {
    }
}
