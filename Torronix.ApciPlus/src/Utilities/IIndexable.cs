/*
 * Covariant read-only sequence with a count and a positional indexer.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Utilities
{
    public interface IIndexable<out T> : IEnumerable<T>
    {
        T this[int index] { get; }
        int Count { get; }
    }
}
