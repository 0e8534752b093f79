/*
 * This library's own read-only dictionary, with key lookup, count and key check, and its keys and
 * values as indexable sequences.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Utilities
{
    public interface IReadOnlyDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        TValue this[TKey key] { get; }

        int Count { get; }

        bool ContainsKey(TKey key);

        IIndexable<TKey> Keys { get; }

        IIndexable<TValue> Values { get; }
    }
}
