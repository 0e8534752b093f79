/*
 * Builds a scalar record: data type, limits (raw), number of decimals, unit and the compu method
 * that turns raw values into physical ones and back.
 */
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    internal sealed class Tea2PlusScalarRecordBuilder : IScalarRecordBuilder
    {
        private readonly Tea2PlusScalarRecord record;

        public Tea2PlusScalarRecordBuilder()
        {
            record = new Tea2PlusScalarRecord();
        }

        public Tea2PlusScalarRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusScalarRecord(parent);
        }

        public PrimitiveDataType DataType
        {
            get { return record.PrimitiveDataType; }
            set { record.PrimitiveDataType = value; }
        }

        public ICompuMethod CompuMethod
        {
            get { return record.CompuMethod; }
            set { record.CompuMethod = value; }
        }

        /// <summary>
        /// The getter reads DefaultUnit while the setter writes Unit, so reading back after a set
        /// does not have to return the value that was set.
        /// </summary>
        public IUnit Unit
        {
            get { return record.DefaultUnit; }
            set { record.Unit = value; }
        }

        /// <summary>
        /// The limits are raw values, taken before the compu method converts them to physical
        /// values.
        /// </summary>
        public PrimitiveValue MinValueInternal
        {
            get { return record.getInternalMinValue(); }
            set { record.SetInternalMinValue(value); }
        }

        public PrimitiveValue MaxValueInternal
        {
            get { return record.getInternalMaxValue(); }
            set { record.SetInternalMaxValue(value); }
        }

        /// <summary>
        /// Like Unit, the getter reads DefaultNumberOfDecimals while the setter writes
        /// NumberOfDecimals.
        /// </summary>
        public int NumberOfDecimals
        {
            get { return record.DefaultNumberOfDecimals; }
            set { record.NumberOfDecimals = value; }
        }

        /// <summary>
        /// The explicit interface member gives interface callers an IValueRecord, while the public
        /// Record below gives the concrete type, and both return the same instance the setters
        /// filled.
        /// </summary>
        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusScalarRecord Record => record;
    }
}
