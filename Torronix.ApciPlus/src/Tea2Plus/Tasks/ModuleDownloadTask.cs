/*
 * Downloads one software module into a node: for each data block of the module a RequestDownload
 * (memory identifier, start address, uncompressed size, data format), the TransferData requests
 * carrying the block (as long as the node allows) and a RequestTransferExit; then the node checks
 * the module (CheckDownloadOfModuleTask). Statistics time the whole module, each block and the
 * check. The estimated time assumes half of the bus speed carries data, plus the package's
 * software validation time. Progress is the share of the module's bytes the node accepted (the
 * last 1 % is the check).
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Builds, in its constructor, one fixed sequence of steps that the base task set runs in
    /// order: for each block, small Cliff actions run between the protocol tasks to restart and
    /// read the shared stopwatches and to feed each RequestDownload answer into the transfer that
    /// follows it. Block addresses and formats are read from the software once, up front, but block
    /// bytes are pulled lazily through ReadBlock while each transfer runs. Progress comes from
    /// summing what every BlockTransferTask reports as accepted.
    /// </summary>
    internal class ModuleDownloadTask : SequentialTaskSet
    {
        /// <summary>
        /// Basis points (99.00 %) given to the transfer phase; the remaining 100 points are only
        /// reached when the task state is Completed.
        /// </summary>
        private const int TransferDataShare = 9900;

        private readonly ISoftware software;
        private readonly ModuleDownloadStatistics statistics;
        private readonly List<BlockTransferTask> transfers = new List<BlockTransferTask>();
        private readonly CheckDownloadOfModuleTask check;
        private readonly Stopwatch moduleStopwatch = new Stopwatch();
        private readonly Stopwatch blockStopwatch = new Stopwatch();
        /// <summary>
        /// -1 matches no block index, so the first ReadBlock call always moves the software cursor
        /// to the first block it needs.
        /// </summary>
        private int positionedBlock = -1;

        public ModuleDownloadTask(IApplicationLayerProvider provider, Tea2PlusNode node, byte memoryIdentifier, ISoftware software,
                                  ISoftwareProcessingTime validationTime, BaudrateIdentifier busSpeed, int priority)
            : base(priority)
        {
            this.software = software;
            statistics = new ModuleDownloadStatistics(software as Software);
            ushort ta = node.Id.PhysicalAddress;

            // The reset runs as a step, so the module time starts when the sequence reaches it,
            // not when the task is built.
            Add(new Cliff(this, () => moduleStopwatch.ResetTicks()));
            List<BlockInfo> blocks = ReadBlocks(software);
            for (int i = 0; i < blocks.Count; i++)
            {
                // The for loop variable is shared across iterations, so this copy keeps each
                // ReadBlock lambda bound to its own block index.
                int index = i;
                BlockInfo block = blocks[i];
                var request = new RequestDownloadTask(provider, ta, memoryIdentifier, block.StartAddress, (uint)block.UncompressedSize,
                                                      block.DataFormatIdentifier, priority);
                var transfer = new BlockTransferTask(provider, ta, TAType.Physical, max => ReadBlock(index, max), priority);
                transfers.Add(transfer);
                Add(new Cliff(this, () => blockStopwatch.ResetTicks()));
                Add(request);
                // This step must sit between the request and its transfer: the transfer only
                // learns the node's maximum block length from the RequestDownload answer.
                Add(new Cliff<RequestDownloadTask>(request, r => transfer.MaxBlockLength = r.MaxBlockLength));
                Add(transfer);
                Add(new RequestTransferExitTask(provider, ta, TAType.Physical, priority));
                // The request announced the uncompressed size, but the statistics record the
                // block's Size, the length of the data that is actually read from the software.
                Add(new Cliff(this, () => statistics.Add(new BlockTransferStatistics(blockStopwatch.Ticks, transfer.TransferDataItems, memoryIdentifier,
                                                                                      block.StartAddress, (uint)block.Size))));
            }

            // When no signature calculation timeout is configured, 0 is passed to the check.
            uint checkTimeout = software.ComponentProgrammingTimeouts?.MaximumSignatureCalculationMs?.GetMaximum(software) ?? 0;
            check = new CheckDownloadOfModuleTask(provider, ta, software, checkTimeout, priority);
            Add(check);
            Add(new Cliff(this, () =>
            {
                statistics.CheckDownloadOfModule = check.Statistics;
                statistics.TotalTicks = moduleStopwatch.Ticks;
            }));

            OriginalEstimatedTimeMs = Estimate(software, validationTime, busSpeed);
        }

        /// <summary>
        /// Gives other tasks of the assembly the lock that guards this task's progress.
        /// </summary>
        internal new object Lock => base.Lock;

        public ISoftware Software => software;

        public ModuleDownloadStatistics Statistics => statistics;

        /// <summary>
        /// The estimated time of the whole module, made when the task was built.
        /// </summary>
        public uint OriginalEstimatedTimeMs { get; }

        /// <summary>
        /// The number of bytes the node accepted so far.
        /// </summary>
        public ulong Transfered => transfers.Aggregate(0ul, (sum, t) => sum + t.Transfered);

        /// <summary>
        /// Example: with 10000 total bytes and 5000 accepted, 5000 * 9900 / 10000 gives 4950; an
        /// empty module gives 0 until the task completes.
        /// </summary>
        public int GetBasisPoints()
        {
            if (State == TaskState.Completed)
            {
                return 10000;
            }

            long total = software.TotalSize;
            if (total <= 0)
            {
                return 0;
            }

            // The Min keeps the value at 9900 even if the reported accepted bytes exceed the
            // module size.
            return (int)System.Math.Min(TransferDataShare, (long)Transfered * TransferDataShare / total);
        }

        public override Progress GetProgress()
        {
            return new Progress(GetBasisPoints(), true);
        }

        /// <summary>
        /// Moving to a block means rewinding and stepping forward index times; later calls for the
        /// same block skip this and continue reading from the software's current position, so each
        /// call returns the next chunk of at most maxNoOfBytes.
        /// </summary>
        private byte[] ReadBlock(int index, int maxNoOfBytes)
        {
            if (positionedBlock != index)
            {
                software.MoveFirst();
                for (int i = 0; i < index; i++)
                {
                    software.MoveNext();
                }

                positionedBlock = index;
            }

            return software.Read(maxNoOfBytes);
        }

        private static List<BlockInfo> ReadBlocks(ISoftware software)
        {
            var blocks = new List<BlockInfo>();
            if (software == null || software.TotalSize == 0)
            {
                return blocks;
            }

            // Reads every block's header data in one pass so the constructor can build all steps
            // before anything is sent.
            software.MoveFirst();
            do
            {
                blocks.Add(new BlockInfo
                {
                    StartAddress = software.StartAddress,
                    Size = software.Size,
                    UncompressedSize = software.UncompressedSize,
                    DataFormatIdentifier = (byte)((software.CompressionMethod << 4) | (software.EncryptionMethod & 0x0F))
                });
            }
            while (software.MoveNext());

            // Rewinds the software cursor so it is back on the first block after the scan.
            software.MoveFirst();
            return blocks;
        }

        private static uint Estimate(ISoftware software, ISoftwareProcessingTime validationTime, BaudrateIdentifier busSpeed)
        {
            // Only half the bus speed is counted as carrying data. Example: the 500000 default
            // gives 250000 bit/s, so 1,000,000 bytes take 8,000,000 * 1000 / 250000 = 32000 ms.
            double bitsPerSecond = BitsPerSecond(busSpeed) / 2.0;
            double transferMs = software.TotalSize * 8 * 1000.0 / bitsPerSecond;
            // A negative validation estimate counts as 0.
            double validationMs = validationTime == null ? 0 : System.Math.Max(0, validationTime.GetEstimate(software));
            double total = transferMs + validationMs;
            // Values too large for a uint are clamped to uint.MaxValue instead of overflowing in
            // the cast.
            return total >= uint.MaxValue ? uint.MaxValue : (uint)total;
        }

        private static double BitsPerSecond(BaudrateIdentifier busSpeed)
        {
            switch (busSpeed)
            {
                case BaudrateIdentifier.PC9600:
                    return 9600;
                case BaudrateIdentifier.PC19200:
                    return 19200;
                case BaudrateIdentifier.PC38400:
                    return 38400;
                case BaudrateIdentifier.PC57600:
                    return 57600;
                case BaudrateIdentifier.PC115200:
                    return 115200;
                case BaudrateIdentifier.CAN125000:
                    return 125000;
                case BaudrateIdentifier.CAN250000:
                    return 250000;
                case BaudrateIdentifier.CAN1000000:
                    return 1000000;
                // Any identifier not listed here is estimated at 500000 bit/s.
                default:
                    return 500000;
            }
        }

        /// <summary>
        /// Holds a copy of one block's header values so the steps do not depend on where the
        /// software cursor is when they run.
        /// </summary>
        private sealed class BlockInfo
        {
            public uint StartAddress;
            public long Size;
            public long UncompressedSize;
            public byte DataFormatIdentifier;
        }
    }
}
