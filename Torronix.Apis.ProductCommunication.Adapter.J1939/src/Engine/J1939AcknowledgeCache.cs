namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Engine
{
    using System.Collections.Concurrent;

    /// <summary>
    /// The <see cref="IJ1939AcknowledgeCache"/> ensures that only one <see cref="J1939Acknowledge"/> is sent
    /// per target identifier in the whole system.
    /// </summary>
    internal class J1939AcknowledgeCache : IJ1939AcknowledgeCache
    {
        /// <summary>
        /// The instance of J1939AcknowledgeCache for singleton use.
        /// </summary>
        internal static readonly IJ1939AcknowledgeCache Instance = new J1939AcknowledgeCache();

        /// <summary>
        /// Holds the Requests by their <see cref="IJ1939AcknowledgeCacheKey"/>.
        /// </summary>
        private readonly ConcurrentDictionary<
            IJ1939AcknowledgeCacheKey,
            J1939Acknowledge> cache
                = new ConcurrentDictionary<IJ1939AcknowledgeCacheKey, J1939Acknowledge>();

        /// <summary>
        /// Initializes a new instance of the <see cref="J1939AcknowledgeCache" /> class.
        /// </summary>
        private J1939AcknowledgeCache()
        {
        }

        /// <inheritdoc />
        public void Add(IJ1939AcknowledgeCacheKey key, J1939Acknowledge acknowledge)
        {
            // Indexer assignment overwrites any acknowledgement already stored for the key, so the
            // last Add wins and only one entry exists per key.
            this.cache[key] = acknowledge;
        }

        /// <inheritdoc />
        public J1939Acknowledge? Get(IJ1939AcknowledgeCacheKey key)
        {
            // TryGetValue is thread-safe; a missing key yields null, which callers can treat as
            // "no acknowledgement yet".
            if (this.cache.TryGetValue(key, out J1939Acknowledge acknowledge))
            {
                return acknowledge;
            }

            return null;
        }

        /// <inheritdoc />
        public void Clear()
        {
            // Clears entries for every request in the process, since the cache is a single shared
            // instance.
            this.cache.Clear();
        }
    }
}
