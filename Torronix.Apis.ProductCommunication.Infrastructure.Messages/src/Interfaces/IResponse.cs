namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces
{
    /// <summary>
    /// Represents a response from the adapter layer, tied to its request through the correlation id.
    /// </summary>
    public interface IResponse : IIdentifiable
    {
    }
}
