/*
 * Describes one numeric calibration value by its limits, byte size, unit and decimals, and reads
 * or writes it at one position of a DataStorage that tables and bit fields may share. The number
 * is stored in the default unit: Value, MinValue and MaxValue convert it for display through
 * AutoConverter, and the Value setter restores it before storing. When a bit range is given, the
 * value is read and written by startBit and noOfBits instead of arrayIndex. Validation restores a
 * candidate to the default unit before comparing it with min and max. The XML methods export the
 * value, the definition and the unit objects they reference.
 */
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2.ValueRecord;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml.Linq;
    using Torronix.ApciPlus.Architecture.ValueRecord;
    using Torronix.ApciPlus.Utilities;
    using RecordType = Torronix.ApciPlus.Architecture.ValueRecord.RecordType;

    [Serializable]
    internal sealed class ScalarRecord :
        IScalarRecord, IPrimitiveRecord, IHaveStorage, INativeUnitScalarRecord, IBitFieldMemberable
    {
        /// <summary>
        /// Limits in the default unit; validation restores incoming values to that unit before
        /// comparing.
        /// </summary>
        private double min;
        private double max;
        /// <summary>
        /// Size in bytes: 1, 2 or 4 at construction. Resize can change it later, and GetXmlDataType
        /// maps it to an XML type name.
        /// </summary>
        private byte dataSize;
        private Unit unit;
        private byte numberOfDecimals;
        private Tea2.Tea2Parameter parameter;

        /// <summary>
        /// Internal so that a matrix leaf can re-point a cloned scalar at another storage.
        /// </summary>
        internal DataStorage storage;
        /// <summary>
        /// Storage slot read and written when no bit range is used; matrix elements set it through
        /// SetIndex.
        /// </summary>
        private int arrayIndex;
        private readonly int startBit;
        /// <summary>
        /// Defaults to BitsNotUsedIndicator, so a scalar built without a bit range reads by
        /// arrayIndex.
        /// </summary>
        private readonly int noOfBits = BitsNotUsedIndicator;
        private readonly bool isTable;
        private const int BitsNotUsedIndicator = int.MaxValue;

        /// <summary>
        ///     A primitive scalar value record.
        /// </summary>
        public ScalarRecord(double min, double max, byte dataSize, Unit unit, byte numberOfDecimals)
        {
            // Rejects any size other than 1, 2 or 4 bytes before a record exists.
            if (dataSize != 1 && dataSize != 2 && dataSize != 4)
            {
                throw new InvalidOperationException("Illegal datasize supplied from database");
            }

            this.min = min;
            this.max = max;
            this.dataSize = dataSize;
            this.unit = unit;
            this.numberOfDecimals = numberOfDecimals;
            // Owns a fresh storage at slot 0, unlike the other constructors, which take a storage
            // from the caller.
            storage = new DataStorage();
            arrayIndex = 0;
        }

        /// <summary>
        ///     A primitive scalar value record.
        /// </summary>
        public ScalarRecord(double min, double max, byte dataSize, Unit unit, byte numberOfDecimals,
            DataStorage storage, int arrayIndex) :
            this(min, max, dataSize, unit, numberOfDecimals, storage, arrayIndex, 0,
                BitsNotUsedIndicator, false)
        {
        }

        /// <summary>
        ///     A primitive scalar value record.
        /// </summary>
        public ScalarRecord(double min, double max, byte dataSize, Unit unit, byte numberOfDecimals,
            DataStorage storage, int startBit, int noOfBits, bool isTable) :
            this(min, max, dataSize, unit, numberOfDecimals, storage, 0, startBit, noOfBits, isTable)
        {
        }

        /// <summary>
        /// Every storage-taking public constructor ends here: the array form passes startBit 0 and
        /// BitsNotUsedIndicator, and the bit form passes arrayIndex 0.
        /// </summary>
        private ScalarRecord(double min, double max, byte dataSize, Unit unit, byte numberOfDecimals,
            DataStorage storage, int arrayIndex, int startBit, int noOfBits, bool isTable)
        {
            if (dataSize != 1 && dataSize != 2 && dataSize != 4)
            {
                throw new InvalidOperationException("Illegal data size supplied from database");
            }

            this.min = min;
            this.max = max;
            this.dataSize = dataSize;
            this.unit = unit;
            this.numberOfDecimals = numberOfDecimals;
            this.storage = storage;
            this.arrayIndex = arrayIndex;
            this.startBit = startBit;
            this.noOfBits = noOfBits;
            this.isTable = isTable;
        }

        public override int GetHashCode()
        {
            // Hashes by data size only, which stays consistent with Equals because equal records
            // share dataSize; many unequal records collide.
            return this.dataSize;
        }

        /// <summary>
        /// Equal when the definitions match and both records either lack a value or hold equal
        /// default-unit values; a null argument fails in DefinitionEquals.
        /// </summary>
        public bool Equals(ScalarRecord other)
        {
            if (!this.DefinitionEquals(other))
            {
                return false;
            }

            if (this.HasValue != other.HasValue)
            {
                return false;
            }

            if (!this.HasValue)
            {
                return true;
            }

            return this.DefaultValue.Equals(other.DefaultValue);
        }

        public bool Equals(IValueRecord other)
        {
            return this.Equals(other as ScalarRecord);
        }

        public override bool Equals(object other)
        {
            return this.Equals(other as ScalarRecord);
        }

        /// <summary>
        /// Deep copy with cloned storage; Parameter is carried over, and the new record's setter
        /// accepts it because it has none yet.
        /// </summary>
        public object Clone()
        {
            var cloneStorage = (DataStorage)storage.Clone();
            return new ScalarRecord(min, max, dataSize, unit, numberOfDecimals, cloneStorage,
                    arrayIndex, startBit, noOfBits, isTable)
                {Parameter = this.Parameter};
        }

        /// <summary>
        /// Shares the same storage object, so writes through the copy change this record's value;
        /// matrix leaves rely on this for element views.
        /// </summary>
        internal ScalarRecord CloneWithSameStorage()
        {
            return new ScalarRecord(min, max, dataSize, unit, numberOfDecimals, storage,
                    arrayIndex, startBit, noOfBits, isTable)
                {Parameter = this.Parameter};
        }

        /// <summary>
        /// Binds a copy to a storage supplied by the caller, keeping the index and bit range.
        /// </summary>
        public IBitFieldMemberable Clone(DataStorage parentStorage)
        {
            return new ScalarRecord(min, max, dataSize, unit, numberOfDecimals, parentStorage,
                    arrayIndex, startBit, noOfBits, isTable)
                {Parameter = this.Parameter};
        }

        public RecordType RecordType
        {
            get { return RecordType.Scalar; }
        }

        public bool IsPrimitive
        {
            get { return true; }
        }

        public bool IsStruct
        {
            get { return false; }
        }

        public bool IsArray
        {
            get { return false; }
        }

        public bool IsMatrix
        {
            get { return false; }
        }

        public bool IsAxis
        {
            get { return false; }
        }

        public bool IsBitField
        {
            get { return false; }
        }

        public bool IsBlob
        {
            get { return false; }
        }

        public bool HasValue
        {
            // Reflects the whole storage, not this slot alone.
            get { return storage.HasValue; }
        }

        public bool IsValueChanged => storage.IsValueChanged(this.arrayIndex);

        public void ResetValueChanged()
        {
            // Both methods call ResetChanged, and the flag decides whether this slot is cleared or
            // marked changed.
            storage.ResetChanged(this.arrayIndex, false);
        }

        public void SetValueChanged()
        {
            storage.ResetChanged(this.arrayIndex, true);
        }

        public bool DefinitionEquals(IValueRecord other)
        {
            var otherScalar = other as ScalarRecord;
            if (otherScalar == null)
            {
                return false;
            }

            // unit.Equals needs a non-null unit, so when this unit is null the other unit must be
            // null too, with the other fields compared as usual.
            if (unit == null)
            {
                return otherScalar.unit == null &&
                    min == otherScalar.min &&
                    max == otherScalar.max &&
                    dataSize == otherScalar.dataSize &&
                    this.numberOfDecimals == otherScalar.numberOfDecimals;
            }

            return min == otherScalar.min &&
                    max == otherScalar.max &&
                    dataSize == otherScalar.dataSize &&
                    this.numberOfDecimals == otherScalar.numberOfDecimals &&
                    unit.Equals(otherScalar.unit);
        }

        /// <summary>
        /// Retrieves the data size
        /// </summary>
        public int DataSize
        {
            get { return this.dataSize; }
        }

        /// <summary>
        /// Changes the data size - only used when some configurations (max value determined by
        /// preferences) has been made after the data has been parsed and scalars been created.
        /// </summary>
        /// <param name="newDataSize">The new data size</param>
        internal void Resize(byte newDataSize)
        {
            // Only the size changes; limits and stored values stay as they are.
            this.dataSize = newDataSize;
        }

        public PrimitiveDataType PrimitiveDataType
        {
            get { return PrimitiveDataType.ScalarDouble; }
        }

        public PrimitiveRecordType PrimitiveRecordType
        {
            get { return PrimitiveRecordType.Scalar; }
        }

        public bool IsEnum
        {
            get { return false; }
        }

        public bool IsScalar
        {
            get { return true; }
        }

        public bool IsString
        {
            get { return false; }
        }

        public bool IsBool
        {
            get { return false; }
        }

        public bool IsDateTime
        {
            get { return false; }
        }

        public bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            var asDouble = default(double);
            // A PrimitiveValue that cannot be cast to double yields StringConversionError instead
            // of throwing.
            try
            {
                asDouble = (double) value;
            }
            catch (FormatException)
            {
                validationResult = ValidationResult.StringConversionError;
                return false;
            }


            // Data should be saved in a native unit, convert value to recorded unit (restore)
            asDouble = (double) AutoConverter.Restore(asDouble, this.unit);

            // Max is checked before min; e.g. with min 0 and max 100, a restored 120 gives
            // ToBigValue, -5 gives ToSmallValue and 50 gives Valid.
            if (MinMaxValidator.IsGreaterThanMax(asDouble, max))
            {
                validationResult = ValidationResult.ToBigValue;
            }
            else if (MinMaxValidator.IsLessThanMin(asDouble, min))
            {
                validationResult = ValidationResult.ToSmallValue;
            }
            else
            {
                validationResult = ValidationResult.Valid;
            }

            return validationResult == ValidationResult.Valid;
        }

        public bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult)
        {
            // A context takes over validation entirely, keyed by the owning parameter's code, so
            // Parameter must be set before calling with a context.
            if (context != null)
            {
                return context.IsValid(this.parameter.Id.Code, value, out validationResult);
            }

            return this.IsValid(value, out validationResult);
        }

        public PrimitiveValue Value
        {
            // Reads in the default unit and converts for display; the setter restores to the
            // default unit, so stored values always stay in one unit.
            get { return AutoConverter.Convert(DefaultValue, this.unit); }
            set
            {
                var v = AutoConverter.Restore(value, this.unit);
                this.DefaultValue = v;
            }
        }

        /// <summary>
        /// Sets and gets the value in default immutable unit
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when getting value without value.</exception>
        public PrimitiveValue DefaultValue
        {
            get
            {
                // Getting without a value throws, while setting creates the initial storage and
                // marks this slot changed.
                if (!storage.HasValue)
                {
                    throw new InvalidOperationException("This scalar record does not have a value.");
                }

                // The bit range takes precedence over arrayIndex whenever noOfBits was given.
                return AreBitsUsed ? storage.GetValue(startBit, noOfBits, isTable) : storage.GetValue(arrayIndex);
            }
            internal set
            {
                if (!storage.HasValue)
                {
                    storage.CreateInitialStorage();
                    this.SetValueChanged();
                }

                if (AreBitsUsed)
                {
                    storage.SetValue(startBit, noOfBits, isTable, (double) value);
                }
                else
                {
                    storage.SetValue(arrayIndex, (double) value);
                }
            }
        }

        private bool AreBitsUsed => this.noOfBits != BitsNotUsedIndicator;

        public ICompuMethod CompuMethod
        {
            // No computation method; values are plain numbers, converted only by unit.
            get { return null; }
        }

        public IUnit Unit
        {
            // Unit and decimals come from AutoConverter.GetUnitInfo and may differ from the stored
            // ones; the Default members expose the raw ones.
            get { return this.AutoConvertUnitInfo().Unit; }
        }

        internal Unit DefaultUnit
        {
            get { return this.unit; }
        }

        public PrimitiveValue MinValue
        {
            get { return AutoConverter.Convert(min, unit); }
        }

        internal PrimitiveValue DefaultMinValue
        {
            get { return min; }
        }

        public PrimitiveValue MaxValue
        {
            get { return AutoConverter.Convert(max, unit); }
        }

        internal PrimitiveValue DefaultMaxValue
        {
            get { return max; }
        }

        public PrimitiveValue CurrentMaxValue(IParameterContext icontext)
        {
            ParameterContext context = icontext as ParameterContext;
            // When the owning parameter's value is not scalar, the converted static max is
            // returned; otherwise the context, cast to ParameterContext, supplies the current max.
            // Parameter must be set.
            if (!(Parameter.Value is IScalarRecord))
            {
                return this.MaxValue;
            }

            return context.GetMaxValue(Parameter);
        }

        public PrimitiveValue CurrentMinValue(IParameterContext icontext)
        {
            ParameterContext context = icontext as ParameterContext;
            // Mirrors CurrentMaxValue: the static converted min, or the context's current min for
            // scalar parameters.
            if (!(Parameter.Value is IScalarRecord))
            {
                return this.MinValue;
            }

            return context.GetMinValue(Parameter);
        }

        public bool IsCurrentValueValid(out ValidationResult validationResult)
        {
            // Validates the displayed value; IsValid restores it, so the comparison with min and
            // max happens in the default unit.
            return this.IsValid(Value, out validationResult);
        }

        public int NumberOfDecimals
        {
            get { return this.AutoConvertUnitInfo().NumberOfDecimals; }
        }

        internal int DefaultNumberOfDecimals
        {
            get { return this.numberOfDecimals; }
        }

        private UnitInfo AutoConvertUnitInfo()
        {
            return AutoConverter.GetUnitInfo(this.numberOfDecimals, this.unit);
        }

//For primitive arrays
        public void SetValue(double[] doubles)
        {
            // Fills the storage's initial contents from the given array, for primitive arrays.
            storage.CreateInitialStorage(doubles);
        }

        internal void SetIndex(int index)
        {
            // Lets a matrix leaf point a shared-storage copy at a table slot.
            this.arrayIndex = index;
        }

        public double[] DataArray
        {
            get { return storage.ValueArray; }
        }

        /// <summary>
        ///     Parameter shall be set by owner (Tea2Parameter) when scalar is created and how the record is used(static property, dynamic, etc..).
        /// </summary>
        public Tea2.Tea2Parameter Parameter
        {
            get
            {
                return this.parameter;
            }
            set
            {
                // Only the first assignment sticks; later sets are ignored, which lets the clones
                // pass Parameter through their initializers.
                if (this.parameter == null)
                {
                    this.parameter = value;
                }
            }
        }

        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            throw new NotSupportedException(
                $"{nameof(ExportValueItem)} with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        public XElement ExportValueItem()
        {
            // Writes the default-unit value in invariant culture, along with the unit id, caption
            // and physical dimension id; DefaultValue throws when no value exists.
            return new XElement(XmlDefinition.ParameterValue1_0.Elem.Scalar,
                new XElement(XmlDefinition.ParameterValue1_0.Elem.Value,
                    new XAttribute(XmlDefinition.ParameterValue1_0.Attr.unitGlobalDataRef, this.unit.Id),
                    new XAttribute(XmlDefinition.ParameterValue1_0.Attr.unit, this.unit.Caption),
                    new XAttribute(XmlDefinition.ParameterValue1_0.Attr.physicalDimensionDataRef, this.unit.PhysicalDimension.Id),
                    DefaultValue.ToString(CultureInfo.InvariantCulture)));
        }

        public void ImportValueItem(XElement item)
        {
            if (item.Name.Equals(XmlDefinition.ParameterValue1_0.Elem.Scalar))
            {
                var obj = item.Element(XmlDefinition.ParameterValue1_0.Elem.Value);
                if (obj == null)
                {
                    throw new ArgumentOutOfRangeException(
                        string.Format("Xml is not valid. Expected element Value. Found: {0}", item.Name.LocalName));
                }

                // The Value element's text is read as a double and assigned through Value, so
                // AutoConverter.Restore runs before it is stored.
                this.Value = (double) (double) obj;
            }
            else if (item.Name.Equals(Tea2Plus.ValueRecord.XmlDefinition.Value.Elem.Scalar))
            {
                // The second accepted form carries the number directly as the Scalar element's
                // text.
                this.Value = (double) item;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Trying to set Scalar from {0}", item.Name.LocalName));
            }
        }

        public XElement ExportDefinitionItem()
        {
            // Limits and decimals are written raw in the default unit; datatype comes from the
            // byte size.
            return new XElement(XmlDefinition.DataDef1_0.Elem.Scalar,
                new XAttribute(XmlDefinition.DataDef1_0.Attr.datatype, this.GetXmlDataType(this.dataSize)),
                new XAttribute(XmlDefinition.DataDef1_0.Attr.minValue, this.min),
                new XAttribute(XmlDefinition.DataDef1_0.Attr.maxValue, this.max),
                new XAttribute(XmlDefinition.DataDef1_0.Attr.numberOfDecimals, this.numberOfDecimals),
                new XElement(XmlDefinition.DataDef1_0.Elem.Unit,
                    new XAttribute(XmlDefinition.DataDef1_0.Attr.globalDataRef, this.unit.Id),
                    new XAttribute(XmlDefinition.DataDef1_0.Attr.physicalDimensionDataRef, this.unit.PhysicalDimension.Id)));
        }
        public IEnumerable<XElement> ExportGlobalObjectsFromRecord() {

            // Emits the unit and its physical dimension as separate global objects linked by the
            // dimension id, which the definition and value exports reference.
            var returnList = new List<XElement>();

            returnList.Add(new XElement(XmlDefinition.GlbData1_0.Elem.Unit,
                new XAttribute(XmlDefinition.GlbData1_0.Attr.id, this.unit.Id),
                new XElement(XmlDefinition.GlbData1_0.Elem.Name, this.unit.Caption),
                new XElement(XmlDefinition.GlbData1_0.Elem.PhysicalDimension,
                    new XAttribute(XmlDefinition.GlbData1_0.Attr.globalDataRef, this.unit.PhysicalDimension.Id)
                    )
                )
            );
            returnList.Add(new XElement(XmlDefinition.GlbData1_0.Elem.PhysicalDimension,
                new XAttribute(XmlDefinition.GlbData1_0.Attr.id, this.unit.PhysicalDimension.Id),
                new XElement(XmlDefinition.GlbData1_0.Elem.Name, this.unit.PhysicalDimension.Caption)));
            return returnList;
        }

        private string GetXmlDataType(byte dataSize)
        {
            // Maps 1, 2, 4 and 8 bytes to unsigned XML type names; any other size throws.
            switch (dataSize)
            {
                case 1:
                    return "uint8";
                case 2:
                    return "uint16";
                case 4:
                    return "uint32";
                case 8:
                    return "uint64";
                default:
                    throw new ArgumentOutOfRangeException(nameof(dataSize), dataSize, "Illegal data size.");
            }
        }
    }
}
