/*
 * Records one memory erase: which memory was erased, where it starts, how large it is and how many
 * ticks the erase took. Location and size are fixed at construction. Ticks keeps an internal
 * setter, so code in the same assembly can update the duration after the object exists.
 */
using System;
namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    /// <summary>
    /// Statistics for an erase memory block.
    /// </summary>
    public class MemoryEraseStatistics
    {
        internal MemoryEraseStatistics(Byte memoryIdentifier, UInt32 address, UInt32 size, Int64 ticks)
        {
            this.MemoryIdentifier = memoryIdentifier;
            this.Address = address;
            this.Size = size;
            this.Ticks = ticks;
        }
        
        /// <summary>
        /// Get the total ticks spend.
        /// </summary>
        public Int64 Ticks { get; internal set; }
        /// <summary>
        /// Get the memory descriptor of the erased memory.
        /// </summary>
        public Byte MemoryIdentifier { get; private set; }
        /// <summary>
        /// Get the logical block address of the erased memory.
        /// </summary>
        public UInt32 Address { get; private set; }
        /// <summary>
        /// Get the size of the erased memory.
        /// </summary>
        public UInt32 Size { get; private set; }
    }
}
