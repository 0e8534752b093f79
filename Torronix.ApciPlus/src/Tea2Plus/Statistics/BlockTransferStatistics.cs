/*
 * Holds the timing and location of one block transfer: the memory identifier, start address, size
 * in bytes and the total ticks it took.
 */
using System;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class BlockTransferStatistics
    {
        private readonly TransferDataItems transferDatas;

        internal BlockTransferStatistics(long ticks, TransferDataItems transferDatas, byte memoryIdentifier, UInt32 address, UInt32 size)
        {
            this.TotalTicks = ticks;
            this.transferDatas = transferDatas;
            this.MemoryIdentifier = memoryIdentifier;
            this.Address = address;
            this.Size = size;
        }

        public Byte MemoryIdentifier { get; private set; }
        public UInt32 Address { get; private set; }
        public UInt32 Size { get; private set; }

        /// <summary>
        /// Both counts are read from the held TransferDataItems on every access rather than copied
        /// at construction, so a null object makes them throw NullReferenceException.
        /// </summary>
        public Int64 TransferDataServiceCount { get { return this.transferDatas.ServiceCount; } }
        public Int64 TransferDataServiceResendCount { get { return this.transferDatas.ServiceResendCount; } }
        public Int64 TotalTicks { get; private set; }
    }
}
