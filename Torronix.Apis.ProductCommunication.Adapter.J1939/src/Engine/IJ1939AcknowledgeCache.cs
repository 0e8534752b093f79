/*
 * Contract for a cache of J1939 acknowledge statuses keyed by address and PGN; Get returns a
 * nullable status.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    public interface IJ1939AcknowledgeCache
    {
        void Add(IJ1939AcknowledgeCacheKey key, J1939Acknowledge acknowledge);
        J1939Acknowledge? Get(IJ1939AcknowledgeCacheKey key);
        void Clear();
    }
}
