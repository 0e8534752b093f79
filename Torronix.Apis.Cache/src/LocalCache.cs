/*
 * Keeps cached values in memory in a concurrent dictionary keyed by string, stores each one as an
 * object and casts it back on read.
 */
using System.Collections.Concurrent;

namespace Torronix.Apis.Cache
{
    public class LocalCache : ICache
    {
        private readonly ConcurrentDictionary<string, object> Cache = new ConcurrentDictionary<string, object>();

        public void AddItem<T>(string key, T value)
        {
            // Replaces any existing entry for the key with the new value.
            Cache.AddOrUpdate(key, value, (tKey, existingVal) => value);
        }

        public void Clear()
        {
            Cache.Clear();
        }

        public T GetItem<T>(string key)
        {
            if (Cache.TryGetValue(key, out var value))
            {
                // The cast throws an InvalidCastException when the stored value is not a T.
                return (T) value;
            }

            // A missing key gives default(T), such as null or 0.
            return default(T);
        }

        public void RemoveItem(string key)
        {
            try
            {
                Cache.TryRemove(key, out _);
            }
            catch
            {
            }
        }
    }
}
