/*
 * Defines the Intel HEX record types by their numeric codes, plus an internal record view exposing
 * the type byte and data and copying a data range into a target array.
 */
namespace Torronix.ApciPlus.Utilities
{
    using System;

    public enum IntelHexRecordType : byte
    {
        DataRecord = 0,
        EoF = 1,
        ExtendedSegmentAddress = 2,
        StartSegmentAddress = 3,
        ExtendedLinearAddres = 4,
        StartLinearAddress = 5
    }

    internal interface IIntelHexRecordInternal : IHexRecord
    {
        byte Rectyp { get; }
        byte[] Data { get; }

        void Copy(byte[] target, Int32 targetIndex, Int32 sourceIndex, Int32 length);
        byte[] GetData();
    }
}
