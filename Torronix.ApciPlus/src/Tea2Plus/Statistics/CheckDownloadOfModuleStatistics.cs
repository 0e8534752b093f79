/*
 * Immutable record of one check-download step for a module: the memory identifier, start address
 * and size that were checked, and the ticks the check took.
 */
using System;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class CheckDownloadOfModuleStatistics
    {
        internal CheckDownloadOfModuleStatistics(Byte memoryIdentifier, UInt32 address, UInt32 size, Int64 ticks)
        {
            this.MemoryIdentifier = memoryIdentifier;
            this.Address = address;
            this.Size = size;
            this.Ticks = ticks;
        }

        public Byte MemoryIdentifier { get; private set; }
        public UInt32 Address { get; private set; }
        public UInt32 Size { get; private set; }
        public Int64 Ticks { get; private set; }
    }
}
