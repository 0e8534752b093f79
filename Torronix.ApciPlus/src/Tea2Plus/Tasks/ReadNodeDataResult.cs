/*
 * What was read from one node for a parameter request: the data of its data identifiers and of its
 * memory ranges, each as it came from the node.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class ReadNodeDataResult
    {
        public ReadDataIdentifiersTaskResult DataIdentifierResult { get; set; }

        public ReadMemoryRangesTaskResult MemoryRangeResult { get; set; }
    }

    /// <summary>
    /// The data read per data identifier (without the identifier itself).
    /// </summary>
    internal class ReadDataIdentifiersTaskResult
    {
        public Dictionary<ushort, byte[]> Results { get; set; }
    }

    /// <summary>
    /// The data read per memory range.
    /// </summary>
    internal class ReadMemoryRangesTaskResult
    {
        public Dictionary<Tea2PlusMemoryRange, byte[]> Results { get; set; }
    }
}
