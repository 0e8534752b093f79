/*
 * The extended data records of a fault as an ECU reports them (ReadDTCInformation 0x06): per
 * record its number and bytes, and the value the bytes stand for. The records have fixed layouts:
 * the UTC time stamps (0x10, 0x11) are four bytes of seconds since 1970-01-01, the engine hours
 * (0x12, 0x13) four bytes, the occurrence counter (0x20) two bytes, every other record one byte;
 * all big-endian.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    /// <summary>
    /// ExtendedData keeps one record's number and bytes and works out their value when it is built.
    /// Parse walks a raw answer, uses SizeOf to find where each record ends and builds one
    /// ExtendedData per record. ExtendedDatas is an ordered list of records that allows duplicate
    /// record numbers. It looks a record up by number, and it clones and compares record by record.
    /// ExtendedData is the only type that turns raw bytes into values; ExtendedDatas only stores
    /// and looks up finished records.
    /// </summary>
    [Serializable]
    public class ExtendedData : IExtendedData
    {
        /// <summary>
        /// Time stamp records are added to this UTC instant as seconds; a raw value of 86400 gives
        /// 1970-01-02 00:00 UTC.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public ExtendedData(ExtendedDataRecordNumber recordNumber, byte[] data)
        {
            RecordNumber = recordNumber;
            Data = data;
            // A failed interpretation is caught and kept in Error, so building a record does not
            // throw on odd bytes; InterpretedValue then stays null.
            try
            {
                InterpretedValue = Interpret(recordNumber, data);
            }
            catch (Exception e)
            {
                Error = e;
            }
        }

        /// <summary>
        /// Used by Clone. The byte array and the interpreted value are copied through their own
        /// Clone, a null stays null, and the Error instance is shared.
        /// </summary>
        private ExtendedData(ExtendedData other)
        {
            RecordNumber = other.RecordNumber;
            Data = (byte[])other.Data?.Clone();
            InterpretedValue = (IValueRecord)other.InterpretedValue?.Clone();
            Error = other.Error;
        }

        public IValueRecord InterpretedValue { get; }

        public Exception Error { get; }

        public ExtendedDataRecordNumber RecordNumber { get; }

        public byte[] Data { get; }

        /// <summary>
        /// The number of data bytes of a record, or -1 for a record number that is not known.
        /// </summary>
        internal static int SizeOf(byte recordNumber)
        {
            // The byte is cast to the enum, so any byte without a matching case falls to default
            // and gives -1.
            switch ((ExtendedDataRecordNumber)recordNumber)
            {
                case ExtendedDataRecordNumber.UtcTimestampDtcFirstFailed:
                case ExtendedDataRecordNumber.UtcTimestampDtcEveryTimeFailed:
                case ExtendedDataRecordNumber.EngineHoursDtcFirstFailed:
                case ExtendedDataRecordNumber.EngineHoursDtcEveryTimeFailed:
                    return 4;
                case ExtendedDataRecordNumber.OccurrenceCounter:
                    return 2;
                case ExtendedDataRecordNumber.FaultDetectionCounter:
                case ExtendedDataRecordNumber.HighestFaultDetectionCounter:
                case ExtendedDataRecordNumber.NumberOfOperationCyclesSinceLastValidatedTestFailed:
                case ExtendedDataRecordNumber.NumberOfValidatedTestOperationsCyclesSinceLastValidatedTestFailed:
                case ExtendedDataRecordNumber.NumberOfOperationCyclesSinceFirstValidatedTestFailed:
                case ExtendedDataRecordNumber.NumberOfValidatedTestPassedOperationCyclesSinceLastTestFailed:
                case ExtendedDataRecordNumber.NumberOperationCyclesWithTestFailed:
                case ExtendedDataRecordNumber.NumberOfConsecutiveOperationCyclesWithTestFailed:
                case ExtendedDataRecordNumber.NumberOfWarmUpCyclesSinceTheFaultWasLatestDetected:
                case ExtendedDataRecordNumber.ObdFailureSpecificB1Counter:
                case ExtendedDataRecordNumber.ObdOccurenceCount:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Splits the records of an extended data answer (record number, then its bytes, repeated).
        /// </summary>
        internal static ExtendedDatas Parse(byte[] records)
        {
            var result = new ExtendedDatas();
            int index = 0;
            // Example: the bytes 20 00 05 give record 0x20 with size 2 and data 00 05. The index
            // then reaches 3 and the loop ends with one record.
            while (index < records.Length)
            {
                byte recordNumber = records[index++];
                int size = SizeOf(recordNumber);
                if (size < 0)
                {
                    // An unknown number ends the whole parse, because without its size the start
                    // of the next record cannot be found.
                    throw new UnknownRecordNumberException("Extended data", recordNumber);
                }

                // Skip and Take stop at the end of the array, so a cut-off last record gets fewer
                // bytes than SizeOf gives, and the loop then ends.
                byte[] data = records.Skip(index).Take(size).ToArray();
                index += size;
                result.Add(new ExtendedData((ExtendedDataRecordNumber)recordNumber, data));
            }

            return result;
        }

        private static IValueRecord Interpret(ExtendedDataRecordNumber recordNumber, byte[] data)
        {
            // The bytes are folded big-endian into one number: 00 00 01 2C gives 0x12C, which is
            // 300.
            ulong raw = data.Aggregate(0ul, (value, b) => (value << 8) | b);
            switch (recordNumber)
            {
                case ExtendedDataRecordNumber.UtcTimestampDtcFirstFailed:
                case ExtendedDataRecordNumber.UtcTimestampDtcEveryTimeFailed:
                    var time = new Tea2PlusDateTimeRecord();
                    time.BuildParameterDefinition();
                    time.Value = UnixEpoch.AddSeconds(raw);
                    return time;
                default:
                    // The data type follows the byte count rather than the record number: 4 bytes
                    // give uInt32, 2 give uInt16 and any other count gives uInt8.
                    var builder = new Tea2PlusScalarRecordBuilder
                    {
                        DataType = data.Length == 4 ? PrimitiveDataType.uInt32 : data.Length == 2 ? PrimitiveDataType.uInt16 : PrimitiveDataType.uInt8,
                        CompuMethod = new CompuMethod(new IdenticalCompuMethodFormula("0"), new IdenticalCompuMethodFormula("0")),
                        Unit = new Unit("0", new TextPropertyValue("N/A"), new PhysicalDimension("0", new TextPropertyValue("N/A"), true), true)
                    };
                    builder.Record.BuildParameterDefinition();
                    builder.Record.SetData(data, new DataLayout(true));
                    return builder.Record;
            }
        }

        public IExtendedData Clone()
        {
            return new ExtendedData(this);
        }

        public bool Equals(IExtendedData other)
        {
            // A null Data counts as empty on both sides, so a null array and a zero-length array
            // compare equal.
            return other != null && other.RecordNumber == RecordNumber && (other.Data ?? new byte[0]).SequenceEqual(Data ?? new byte[0]);
        }
    }

    [Serializable]
    public class ExtendedDatas : IExtendedDatas, IEnumerable<IExtendedData>
    {
        private readonly List<IExtendedData> items = new List<IExtendedData>();

        public IEqualityComparer<ExtendedDataRecordNumber> Comparer => EqualityComparer<ExtendedDataRecordNumber>.Default;

        public int Count => items.Count;

        /// <summary>
        /// Returns the first record with that number, or null when there is none; later duplicates
        /// cannot be reached this way.
        /// </summary>
        public IExtendedData this[ExtendedDataRecordNumber key] => items.FirstOrDefault(i => i.RecordNumber == key);

        public IExtendedData this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public IExtendedDatas Clone()
        {
            var copy = new ExtendedDatas();
            // Every record is copied through its own Clone, so the copy shares no record objects
            // with this list.
            copy.items.AddRange(items.Select(i => i.Clone()));
            return copy;
        }

        public bool Equals(IExtendedDatas other)
        {
            // Records are compared by position, so the same records in a different order count as
            // unequal.
            return other != null && other.Count == Count && items.Select((item, i) => item.Equals(other[i])).All(equal => equal);
        }

        public bool Contains(ExtendedDataRecordNumber key)
        {
            return items.Any(i => i.RecordNumber == key);
        }

        public bool Remove(ExtendedDataRecordNumber key)
        {
            // Removes every record with that number and returns true when at least one was
            // removed.
            return items.RemoveAll(i => i.RecordNumber == key) > 0;
        }

        public void Add(IExtendedData item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(IExtendedData item)
        {
            return items.Contains(item);
        }

        public void CopyTo(IExtendedData[] array, int index)
        {
            items.CopyTo(array, index);
        }

        public IEnumerator<IExtendedData> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(IExtendedData item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, IExtendedData item)
        {
            items.Insert(index, item);
        }

        public bool Remove(IExtendedData item)
        {
            return items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }
    }
}
