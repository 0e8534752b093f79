/*
 * Pairs a request's metadata with its payload, and both can be replaced through setters.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public interface IRequest
    {
        IMetaData MetaData { get; set; }

        IPayload Payload { get; set; }
    }
}
