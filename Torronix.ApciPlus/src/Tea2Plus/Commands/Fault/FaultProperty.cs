/*
 * Bit flags selecting what a Tea2Plus fault read returns; for example, Doid | Status |
 * SnapshotData is 0x15.
 */
namespace Torronix.ApciPlus.Tea2Plus.Commands.Fault
{
    using System;

    [Flags]
    public enum FaultProperty
    {
        Doid = 0x1,
        DoidTranslatedTexts = 0x2,
        Status = 0x4,
        StatusByteTranslatedTexts = 0x8,
        SnapshotData = 0x10,
        SnapshotDataTranslatedTexts = 0x20,
        ExtendedData = 0x40,
        SnapshotIdentification = 0x80,
        FailureTypeByteTranslatedTexts = 0x100,
        /// <summary>
        /// The faults the ECU keeps in its own fault memory (read by status mask); without it no
        /// fault is read.
        /// </summary>
        EcuOwnedFault = 0x200,
        /// <summary>
        /// Orders each ECU's faults by their severity, the most severe first.
        /// </summary>
        Priority = 0x400,
        /// <summary>
        /// The time stamps of the first and the latest failure (extended data records 0x10 and
        /// 0x11), also when the other extended data is not asked for.
        /// </summary>
        LatestAndOldestOutOfOrderOccurrenceTimespan = 0x800
    }
}
