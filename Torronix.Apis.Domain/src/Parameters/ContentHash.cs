using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters
{
    /// <summary>
    /// Hash codes built from the contents of a list or dictionary, so that two values or metadata
    /// whose Equals compares the contents hash alike. A null list or dictionary adds nothing.
    /// </summary>
    internal static class ContentHash
    {
        /// <summary>
        /// Combines the items in order, as a list's Equals compares them element by element.
        /// </summary>
        internal static int Ordered<T>(int seed, IEnumerable<T> items)
        {
            unchecked
            {
                var hash = seed;
                foreach (var item in items ?? Enumerable.Empty<T>())
                {
                    hash = hash * -1521134295 + EqualityComparer<T>.Default.GetHashCode(item);
                }
                return hash;
            }
        }

        /// <summary>
        /// Combines keys and values in key order, as a dictionary's Equals sorts both sides by key
        /// before comparing them.
        /// </summary>
        internal static int ByKey<TKey, TValue>(int seed, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            unchecked
            {
                var hash = seed;
                foreach (var pair in (pairs ?? Enumerable.Empty<KeyValuePair<TKey, TValue>>()).OrderBy(p => p.Key))
                {
                    hash = hash * -1521134295 + EqualityComparer<TKey>.Default.GetHashCode(pair.Key);
                    hash = hash * -1521134295 + EqualityComparer<TValue>.Default.GetHashCode(pair.Value);
                }
                return hash;
            }
        }
    }
}
