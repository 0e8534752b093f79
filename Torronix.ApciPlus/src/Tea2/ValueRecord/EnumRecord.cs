/*
 * Holds one enumerated parameter value whose raw number lives in a DataStorage. The number sits
 * either in the storage's first slot or, for a bit-field member, in a bit range of a parent
 * storage. The enum definition (code, byte size, name and the list of value/identifier/caption
 * entries) is fixed at construction, and every lookup dictionary is rebuilt from that list on each
 * access. The first write creates storage and flags it as changed, and reads throw until a value
 * exists. Validation, captions and identifiers all map the stored number through the value list,
 * and the XML methods write the value, a definition that points to the enum by code, and the
 * global enum table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Tea2.DataSource;
using Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    /// <summary>
    /// Equality combines definition equality with the stored value. The hash uses only dataSize, so
    /// records that are equal under Equals always hash alike.
    /// </summary>
    [Serializable]
    internal sealed class EnumRecord : IEnumRecord, IHaveStorage, IBitFieldMemberable
    {
        private byte dataSize;
        private readonly string enumName;
        /// <summary>
        /// Shared by reference with clones. Every dictionary property below is built from this
        /// list, so duplicate values or identifiers make those ToDictionary calls throw
        /// ArgumentException.
        /// </summary>
        private readonly List<EnumValue> enumValueList;
        /// <summary>
        /// Enum code, used for definition equality and as the id that links the definition export
        /// to the global enum export.
        /// </summary>
        private readonly int code;
        /// <summary>
        /// Assigned at most once; see the Parameter setter.
        /// </summary>
        private Tea2Parameter parameter;
        /// <summary>
        /// May be the parent's storage when this record is a bit-field member, in which case reads
        /// and writes go to the parent's values.
        /// </summary>
        internal DataStorage storage;
        /// <summary>
        /// Returned by Identifier when the stored number has no entry in the value list;
        /// ExportValueItem checks for it.
        /// </summary>
        private const string InvalidEnumValueText = "_NO_IDENTIFIER_EXISTS_FOR_CURRENT_VALUE_";
        /// <summary>
        /// Takes size, caption, values and code from the signal details and copies the values into
        /// a new list.
        /// </summary>
        internal EnumRecord(IEnumSignalDetails enumDetails) : this(enumDetails.NumberOfBytes, enumDetails.EnumCaption, enumDetails.EnumValues.ToList(), enumDetails.EnumCode) {}

        /// <summary>
        /// Standalone form with fresh storage and no bit range, so Value reads and writes storage
        /// slot 0.
        /// </summary>
        public EnumRecord(byte dataSize, string enumName, List<EnumValue> enumValueList, int code) : this(dataSize, enumName, enumValueList, code, new DataStorage(), 0, BitsNotUsedIndicator, false) { }

        private readonly int startBit;
        private readonly int noOfBits = BitsNotUsedIndicator;
        private readonly bool isTable;
        /// <summary>
        /// Sentinel for noOfBits meaning the record uses a whole storage value rather than a bit
        /// range; tested by AreBitsUsed.
        /// </summary>
        private const int BitsNotUsedIndicator = int.MaxValue;
        /// <summary>
        /// Only sizes 1, 2 and 4 are accepted; any other size, including 0, throws. startBit,
        /// noOfBits and isTable are passed unchanged to the storage bit accessors.
        /// </summary>
        public EnumRecord(byte dataSize, string enumName, List<EnumValue> enumValueList, int code, DataStorage storage, int startBit, int noOfBits, bool isTable)
        {
            if (dataSize != 1 && dataSize != 2 && dataSize != 4)
            {
                throw new InvalidOperationException("Illegal datasize supplied from database");
            }

            this.dataSize = dataSize;
            this.enumName = enumName;
            this.enumValueList = enumValueList;
            this.code = code;
            this.storage = storage;
            this.startBit = startBit;
            this.noOfBits = noOfBits;
            this.isTable = isTable;
        }

        /// <summary>
        /// A null or non-enum other fails DefinitionEquals and returns false. Two records without
        /// values are equal when their definitions match.
        /// </summary>
        public bool Equals(EnumRecord other)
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

            return this.Value.Equals(other.Value);
        }

        public bool Equals(IValueRecord other)
        {
            return Equals(other as EnumRecord);
        }

        public override bool Equals(object other)
        {
            return Equals(other as EnumRecord);
        }

        public override int GetHashCode()
        {
            return dataSize.GetHashCode();
        }

        public object Clone()
        {
            // The copy gets storage.Clone() and the same value list reference. It is built with
            // the standalone constructor, so it has no bit range.
            return new EnumRecord(dataSize, enumName, enumValueList, code) { storage = (DataStorage)storage.Clone(), Parameter = this.Parameter};
        }

        public Tea2Parameter Parameter
        {
            get { return parameter; }
            // Write-once: assignments are ignored while a parameter is already set, so passing
            // Parameter to clones never overwrites one.
            set
            {
                if (parameter == null)
                {
                    parameter = value;
                }
            }
        }

        /// <summary>
        /// Binds a copy to the given parent storage and keeps startBit, noOfBits and isTable, so
        /// the copy reads and writes those same bits there.
        /// </summary>
        public IBitFieldMemberable Clone(DataStorage parentStorage)
        {
            return new EnumRecord(dataSize, enumName, enumValueList, code, parentStorage, startBit, noOfBits, isTable) { Parameter = this.Parameter };
        }

        public RecordType RecordType { get { return RecordType.PrimitiveRecord; } }

        public bool IsPrimitive { get { return true; } }

        public bool IsStruct { get { return false; } }

        public bool IsArray { get { return false; } }

        public bool IsMatrix { get { return false; } }

        public bool IsAxis { get { return false; } }

        public bool IsBitField { get { return false; } }

        public bool IsBlob { get { return false; } }

        public bool HasValue { get { return this.storage.HasValue; } }

        public bool IsValueChanged
        {
            get
            {
                // Change tracking always uses flag 0, even when the value is a bit range.
                return this.storage.IsValueChanged(0);
            }
        }

        public void ResetValueChanged()
        {
            this.storage.ResetChanged(0, false);
        }

        public void SetValueChanged()
        {
            // ResetChanged with true sets the flag to changed rather than clearing it.
            this.storage.ResetChanged(0, true);
        }

        /// <summary>
        /// Compares code, size and name, then the value list element by element in order, so
        /// reordered entries make definitions differ.
        /// </summary>
        public bool DefinitionEquals(IValueRecord other)
        {
            var enumRecord = other as EnumRecord;
            if (enumRecord == null)
            {
                return false;
            }

            return code == enumRecord.code
                   && dataSize == enumRecord.dataSize
                   && Equals(enumName, enumRecord.enumName)
                   && enumValueList.SequenceEqual(enumRecord.enumValueList);
        }

        public int DataSize { get { return dataSize;} }

        public PrimitiveDataType PrimitiveDataType { get { return PrimitiveDataType.VmoEnum; } }

        public PrimitiveRecordType PrimitiveRecordType { get { return PrimitiveRecordType.EnumRecord; } }

        public bool IsEnum { get { return true; } }

        public bool IsScalar { get { return false; } }

        public bool IsString { get { return false; } }

        public bool IsBool { get { return false; } }

        public bool IsDateTime { get { return false; } }

        /// <summary>
        /// Numeric values are looked up among the entry values; any other value is cast to string
        /// and looked up among identifiers. Example: entries with values 0 and 1 and identifiers 10
        /// and 11 make numeric 1 Valid, numeric 2 IllegalScalarValue, "11" Valid and "12"
        /// IllegalIdentifierValue.
        /// </summary>
        public bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            if (value == null)
            {
                validationResult = ValidationResult.ValueMissing;
                return false;
            }

            if (value.IsNumericType)
            {
                if (EnumIdentifierAndCaptions.ContainsKey(value))
                {
                    validationResult = ValidationResult.Valid;
                    return true;
                }

                validationResult = ValidationResult.IllegalScalarValue;
                return false;
            }

            if (EnumValuesByIdentifier.ContainsKey((string)value))
            {
                validationResult = ValidationResult.Valid;
                return true;
            }

            validationResult = ValidationResult.IllegalIdentifierValue;
            return false;
        }

        /// <summary>
        /// The context plays no part in the result.
        /// </summary>
        public bool IsValid(PrimitiveValue value, Architecture.Entities.IParameterContext context, out ValidationResult validationResult)
        {
            return IsValid(value, out validationResult);
        }

        /// <summary>
        /// True unless noOfBits holds the sentinel.
        /// </summary>
        private bool AreBitsUsed { get { return !(noOfBits == BitsNotUsedIndicator); } }

        public PrimitiveValue Value
        {
            get 
            { 
                if (this.storage.HasValue)
                {
                    return AreBitsUsed ? this.storage.GetValue(startBit, noOfBits, isTable) : this.storage.GetValue(0);
                }

                throw new InvalidOperationException("This enum record does not have a value.");
            }
            set 
            {
                // The first write allocates storage and marks it changed; later writes change only
                // the value and leave the flag as it is.
                if (!this.storage.HasValue)
                {
                    this.storage.CreateInitialStorage();
                    this.SetValueChanged();
                }

                if(AreBitsUsed)
                {
                    this.storage.SetValue(startBit, noOfBits, isTable, value);
                }
                else
                {
                    this.storage.SetValue(0, value);
                }
            }
        }

        public string Caption
        {
            get
            {
                // Reading Value throws when there is no value; a number with no entry yields
                // "##?".
                return EnumIdentifierAndCaptions.ContainsKey(Value)
                            ? EnumIdentifierAndCaptions[Value].Caption
                            : "##?";
            }
        }

        public string DefaultCaption
        {
            get
            {
                // Same lookup as Caption, but returns the caption's default text, which is what
                // ExportValueItem writes.
                return EnumIdentifierAndCaptions.ContainsKey(Value)
                            ? EnumIdentifierAndCaptions[Value].CaptionPropertyValue.DefaultValue
                            : "##?";
            }
        }

        public IDictionary<PrimitiveValue, TextPropertyValue> EnumCaptions
        {
            get { return enumValueList.ToDictionary(key => (PrimitiveValue) key.value,
                                                    val => new TextPropertyValue(val.caption));
            }
        }

        public string Identifier
        {
            get
            {
                // Matches with the PrimitiveValue equality operator; the first matching entry
                // wins.
                var validityValues = enumValueList.FirstOrDefault(x => (PrimitiveValue) x.value == Value);
                return validityValues != null ? validityValues.enumValueCode.ToString() : InvalidEnumValueText;
            }

        }

        public IDictionary<PrimitiveValue, string> EnumIdentifiers
        {
            get { return enumValueList.ToDictionary(k => (PrimitiveValue)k.value,
                                                    v => v.enumValueCode.ToString());
            }
        }

        public IDictionary<PrimitiveValue, IdentifierAndCaption> EnumIdentifierAndCaptions
        {
            get
            {
                return
                    enumValueList.ToDictionary(
                        key => (PrimitiveValue)key.value,
                        val => new IdentifierAndCaption(val.enumValueCode.ToString(), new TextPropertyValue(val.caption)));
            }
        }

        /// <summary>
        /// Keys are the identifier codes as text, the form IsValid looks up for non-numeric input.
        /// </summary>
        public IDictionary<string, PrimitiveValue> EnumValuesByIdentifier
        {
            get
            {
                return enumValueList.ToDictionary
                    (
                      k => k.enumValueCode.ToString(),
                      v => (PrimitiveValue)v.value
                    );
            }
        }

        public ITextPropertyValue Name { get { return new TextPropertyValue(enumName); } }

        /// <summary>
        /// Hands the raw doubles to storage initialization without touching the changed flag.
        /// </summary>
        public void SetValue(double[] doubles)
        {
            this.storage.CreateInitialStorage(doubles);

        }

        public double[] DataArray { get {return this.storage.ValueArray;} }

        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            throw new NotSupportedException("ExportValueItem with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        /// <summary>
        /// Writes the raw number, the default caption and the identifier. A number with no entry is
        /// written with code "256" in place of the marker text, and a record without a value
        /// throws.
        /// </summary>
        public XElement ExportValueItem()
        {
            return new XElement(ParameterValue1_0.Elem.Enum,
                                new XElement(ParameterValue1_0.Elem.Value, Value.Value),
                                new XElement(ParameterValue1_0.Elem.Name,
                                    new XElement(ParameterValue1_0.Elem.Caption, DefaultCaption),
                                    new XElement(ParameterValue1_0.Elem.EnumValueCode, Identifier == InvalidEnumValueText ? "256" : Identifier)));
        }
 
        /// <summary>
        /// Accepts four element forms, each routed through the Value setter, so the first import
        /// creates storage and flags it. A missing child element makes the int cast throw
        /// ArgumentNullException, and unparsable text makes it throw FormatException.
        /// </summary>
        public void ImportValueItem(XElement item)
        {
            // tea2 format
            if (item.Name.Equals(ParameterValue1_0.Elem.Enum))
            {
                Value = (int)item.Element(ParameterValue1_0.Elem.Value);
            }
            // tea2plus format
            else if (item.Name.Equals(Tea2Plus.ValueRecord.XmlDefinition.Value.Elem.Enum))
            {
                Value = (int)item.Element(Tea2Plus.ValueRecord.XmlDefinition.Value.Elem.Value);
            }
            else if (item.Name.Equals(Tea2Plus.ValueRecord.XmlDefinition.Value.Elem.Boolean))
            {
                // Boolean true becomes 1 and false becomes 0.
                Value = (bool)item ? 1 : 0;
            }
            else if (item.Name.Equals(Tea2Plus.ValueRecord.XmlDefinition.Value.Elem.Scalar))
            {
                // A scalar element's own text is read as an integer.
                Value = (int)item;
            }
            else
            {
                throw new InvalidOperationException(string.Format("Tried to set EnumValue from {0}", item.Name.LocalName));
            }

        }

        /// <summary>
        /// Refers to the enum only by code; the table of values is written by
        /// ExportGlobalObjectsFromRecord.
        /// </summary>
        public XElement ExportDefinitionItem()
        {
            return new XElement(DataDef1_0.Elem.Enum,
                                new XAttribute(DataDef1_0.Attr.globalDataRef, code), 
                                new XAttribute(DataDef1_0.Attr.dataSize, dataSize));
        }

        /// <summary>
        /// Builds one global enum element whose id equals code, with one entry per list item
        /// carrying value, identifier and caption, followed by the name.
        /// </summary>
        public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            var enumInternal = new XElement(GlbData1_0.Elem.Enum, new XAttribute(GlbData1_0.Attr.id, code));
            var internalToPhys = new XElement(GlbData1_0.Elem.InternalToPhys);
            foreach (var enumValue in enumValueList)
            {
                var newEnumValue = new XElement(GlbData1_0.Elem.EnumValue,
                                                new XAttribute(GlbData1_0.Attr.value, enumValue.value),
                                                new XElement(GlbData1_0.Elem.Text, 
                                                             new XElement(GlbData1_0.Elem.Identifier, enumValue.enumValueCode), 
                                                             new XElement(GlbData1_0.Elem.Caption, enumValue.caption)));
                internalToPhys.Add(newEnumValue);
            }
            var name = new XElement(GlbData1_0.Elem.Name, Name);

            enumInternal.Add(internalToPhys, name);

            return new List<XElement> { enumInternal };
        }
    }
}
