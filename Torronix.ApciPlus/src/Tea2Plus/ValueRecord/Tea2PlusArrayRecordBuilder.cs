/*
 * Builds an array value record. The builder owns a new Tea2PlusArrayRecord, optionally under a
 * parent, and passes the length and axis parameter code straight through to it. Each
 * SetElementTypeTo method creates a builder of the chosen kind with the array as its parent,
 * installs that builder's record as the element type and returns it, so the caller goes on to
 * configure the element. Calling another of them replaces the earlier element type. The element
 * type must be set before the record's parameter definition is built.
 */
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    internal sealed class Tea2PlusArrayRecordBuilder : IArrayRecordBuilder, IValueRecordBuilder
    {
        private Tea2PlusArrayRecord record;

        public Tea2PlusArrayRecordBuilder()
        {
            record = new Tea2PlusArrayRecord();
        }

        public Tea2PlusArrayRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusArrayRecord(parent);
        }

        /// <summary>
        /// Length is the array's Size; it also drives DataSize and the element count checked on
        /// import.
        /// </summary>
        public int Length
        {
            get
            {
                return record.Size;
            }
            set
            {
                record.Size = value;
            }
        }

        public string AxisParameterCode
        {
            get
            {
                return record.AxisParameterCode;
            }
            set
            {
                record.AxisParameterCode = value;
            }
        }

        public IScalarRecordBuilder SetElementTypeToScalar()
        {
            var valueRecordBuilder = new Tea2PlusScalarRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IEnumRecordBuilder SetElementTypeToEnum()
        {
            var valueRecordBuilder = new Tea2PlusEnumRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IStringRecordBuilder SetElementTypeToString()
        {
            var valueRecordBuilder = new Tea2PlusStringRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IBitFieldRecordBuilder SetElementTypeToBitField()
        {
            var valueRecordBuilder = new Tea2PlusBitFieldRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IStructRecordBuilder SetElementTypeToStruct()
        {
            var valueRecordBuilder = new Tea2PlusStructRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IArrayRecordBuilder SetElementTypeToArray()
        {
            // Nested arrays are built by chaining, with this array as the parent of the inner one.
            var valueRecordBuilder = new Tea2PlusArrayRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IBlobRecordBuilder SetElementTypeToBlob()
        {
            var valueRecordBuilder = new Tea2PlusBlobRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        public IBoolRecordBuilder SetElementTypeToBoolean()
        {
            var valueRecordBuilder = new Tea2PlusBoolRecordBuilder(record);
            record.SetElementType(valueRecordBuilder.Record);
            return valueRecordBuilder;
        }

        /// <summary>
        /// Exposes the same record through the interface and, typed, to internal callers.
        /// </summary>
        IValueRecord IValueRecordBuilder.Record
        {
            get { return record; }
        }

        public Tea2PlusArrayRecord Record
        {
            get { return record; }
        }

    }
}
