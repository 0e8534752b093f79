/*
 * One extended data record: its record number, raw bytes, interpreted value record and error, with
 * Clone and typed equality.
 */
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IExtendedData
    {
        IValueRecord InterpretedValue { get; }
        System.Exception Error { get; }
        ExtendedDataRecordNumber RecordNumber { get; }
        byte[] Data { get; }
        IExtendedData Clone();
        bool Equals(IExtendedData other);
    }
}
