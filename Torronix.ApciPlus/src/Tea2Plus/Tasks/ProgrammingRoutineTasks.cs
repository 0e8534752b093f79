/*
 * The routines of node programming (ISO 14229 RoutineControl, startRoutine), each timed for the
 * programming statistics:
 *   EraseMemoryTask (routine 0xFF00) erases a memory range; its option record is the
 *     address-and-length format 0x45 followed by the Tea2Plus address (memory identifier and 32-bit
 *     address) and the 4-byte size.
 *   CheckDownloadOfModuleTask (routine 0x0202) asks the node to check the downloaded module; its
 *     option record is the memory identifier followed by the module's signature.
 *   CheckProgrammingDependenciesTask (routine 0xFF01) asks the node whether the downloaded
 *     modules fit together.
 * The node answers with a routine status record whose first byte is 0 when the check passed; any
 * other value makes the check fail. Erasing and checking take long: the node answers "response
 * pending" meanwhile, for at most the given time.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal abstract class TimedRoutineTask : RoutineControlTask
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private bool started;

        protected TimedRoutineTask(IApplicationLayerProvider provider, ushort ta, TAType taType, ushort routineIdentifier, byte[] inData, uint nrc78TimeoutMs, int priority)
            : base(provider, ta, taType, RoutineControlType.startRoutine, routineIdentifier, inData, priority)
        {
            MinimumStatusRecordLength = 0;
            Nrc78TimeoutMs = nrc78TimeoutMs == uint.MaxValue ? 0 : nrc78TimeoutMs;
        }

        public override void Execute()
        {
            lock (Lock)
            {
                if (!started)
                {
                    started = true;
                    stopwatch.ResetTicks();
                }
            }

            base.Execute();
        }

        protected override bool HandleConfirm(BaseConfirmParams parameters)
        {
            if (!base.HandleConfirm(parameters))
            {
                return false;
            }

            long ticks = stopwatch.Ticks;
            byte[] record = RoutineStatusRecord;
            if (record != null && record.Length > 0 && record[0] != 0)
            {
                throw new Exception(string.Format("Routine 0x{0:X4} of node {1:X} answered status 0x{2:X2}: {3}.", RoutineIdentifier, TA, record[0], FailureText));
            }

            Completed(ticks);
            return true;
        }

        /// <summary>
        /// What a failed check means.
        /// </summary>
        protected abstract string FailureText { get; }

        /// <summary>
        /// Called with the time the routine took when it passed.
        /// </summary>
        protected abstract void Completed(long ticks);

        protected static byte[] TeaAddress(byte memoryIdentifier, uint address)
        {
            return new[] { memoryIdentifier, (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address };
        }

        protected static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }

    internal class EraseMemoryTask : TimedRoutineTask
    {
        internal const ushort EraseMemoryRoutine = 0xFF00;
        internal const byte AddressAndLengthFormat = 0x45;

        public EraseMemoryTask(IApplicationLayerProvider provider, ushort ta, TAType taType, byte memoryIdentifier, uint address, uint size, int priority, uint timeoutMs)
            : base(provider, ta, taType, EraseMemoryRoutine, Record(memoryIdentifier, address, size), timeoutMs, priority)
        {
            MemoryIdentifier = memoryIdentifier;
            Address = address;
            Size = size;
        }

        public byte MemoryIdentifier { get; }

        public uint Address { get; }

        public uint Size { get; }

        public MemoryEraseStatistics Statistics { get; private set; }

        protected override string FailureText => "memory not erased";

        protected override void Completed(long ticks)
        {
            Statistics = new MemoryEraseStatistics(MemoryIdentifier, Address, Size, ticks);
        }

        private static byte[] Record(byte memoryIdentifier, uint address, uint size)
        {
            var record = new List<byte> { AddressAndLengthFormat };
            record.AddRange(TeaAddress(memoryIdentifier, address));
            record.AddRange(BigEndian(size));
            return record.ToArray();
        }
    }

    internal class CheckDownloadOfModuleTask : TimedRoutineTask
    {
        internal const ushort CheckMemoryRoutine = 0x0202;

        public CheckDownloadOfModuleTask(IApplicationLayerProvider provider, ushort ta, ISoftware software, uint timeoutMs, int priority)
            : base(provider, ta, TAType.Physical, CheckMemoryRoutine, Record(software), timeoutMs, priority)
        {
            Software = software;
        }

        public ISoftware Software { get; }

        public CheckDownloadOfModuleStatistics Statistics { get; private set; }

        protected override string FailureText => "downloaded module not valid";

        protected override void Completed(long ticks)
        {
            long size = Software.HighAddress >= Software.LowAddress ? (long)Software.HighAddress - Software.LowAddress + 1 : 0;
            Statistics = new CheckDownloadOfModuleStatistics(Software.MemoryIdentifier, Software.LowAddress, (uint)size, ticks);
        }

        private static byte[] Record(ISoftware software)
        {
            if (software == null)
            {
                throw new ArgumentNullException(nameof(software));
            }

            var record = new List<byte> { software.MemoryIdentifier };
            if (software.Signature != null)
            {
                record.AddRange(software.Signature);
            }

            return record.ToArray();
        }
    }

    internal class CheckProgrammingDependenciesTask : TimedRoutineTask
    {
        internal const ushort CheckProgrammingDependenciesRoutine = 0xFF01;

        public CheckProgrammingDependenciesTask(IApplicationLayerProvider provider, ushort ta, TAType taType, int priority, uint nrc78TimeoutMs)
            : base(provider, ta, taType, CheckProgrammingDependenciesRoutine, null, nrc78TimeoutMs, priority)
        {
        }

        public CheckProgrammingDependenciesStatistics Statistics { get; private set; }

        protected override string FailureText => "programming dependencies not fulfilled";

        protected override void Completed(long ticks)
        {
            Statistics = new CheckProgrammingDependenciesStatistics(ticks);
        }
    }
}
