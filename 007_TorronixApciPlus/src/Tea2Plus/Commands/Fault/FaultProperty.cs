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
        FailureTypeByteTranslatedTexts = 0x100
    }
}
