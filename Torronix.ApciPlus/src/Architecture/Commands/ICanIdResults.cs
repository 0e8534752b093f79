/*
 * Read-only, indexable sequence of CAN id results; Count bounds the valid indices for the indexer.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Tools;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public interface ICanIdResults : IEnumerable<ICanIdResult>
    {
        ICanIdResult this[int index] { get; }
        int Count { get; }
    }
}
