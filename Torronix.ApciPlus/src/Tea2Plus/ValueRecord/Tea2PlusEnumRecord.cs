/*
 * A value out of a fixed set, each value with an identifier and a caption. GlobalId names the enum
 * in the global data, where its values, identifiers and captions are described. Unsupported
 * values can be removed from a record (EnumUpdater) through the two lookup dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// Keeps the allowed values of an enum in two dictionaries that AddEnumValue and
    /// ClearEnumValues change together: one from raw value to identifier and caption, and one from
    /// identifier back to raw value. The current value's identifier and caption are found by
    /// scanning the first dictionary, and validation accepts only values found there. XML value
    /// import goes through the second dictionary, so a value travels in XML by identifier, not by
    /// number. The definition exports as a reference to GlobalId, and the full value list goes out
    /// as a separate global Enum element. Clones get copies of both dictionaries.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusEnumRecord : Tea2PlusPrimitiveRecord, IEnumRecord
    {
        /// <summary>
        /// Exposed as EnumIdentifierAndCaptions, and the source of the values listed by
        /// ExportGlobalObjectsFromRecord.
        /// </summary>
        internal IDictionary<PrimitiveValue, IdentifierAndCaption> enumValueIdentifierAndCaptions =
            new Dictionary<PrimitiveValue, IdentifierAndCaption>();

        /// <summary>
        /// The reverse lookup used when a value is imported by identifier; it must change together
        /// with the dictionary above.
        /// </summary>
        internal Dictionary<string, PrimitiveValue> enumIdentifierAndValue = new Dictionary<string, PrimitiveValue>();

        public Tea2PlusEnumRecord()
        {
        }

        public Tea2PlusEnumRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Names the global Enum element and takes part in DefinitionEquals and GetHashCode. It
        /// must be set before ExportDefinitionItem, since XAttribute refuses a null value.
        /// </summary>
        public string GlobalId { get; set; }

        /// <summary>
        /// Exported with the global enum; a null Name gives caption reference 0 and an empty
        /// caption.
        /// </summary>
        public ITextPropertyValue Name { get; set; }

        public override PrimitiveRecordType PrimitiveRecordType => PrimitiveRecordType.Enum;

        public override bool IsEnum => true;

        public override Tea2PlusParameter Parameter
        {
            get { return parameter; }
            set
            {
                // Only the first non-null assignment takes effect; while a parameter is held,
                // later sets are ignored.
                if (Parameter == null)
                {
                    parameter = value;
                }
            }
        }

        /// <summary>
        /// Both dictionary properties return the live dictionaries, so changes made through them
        /// act on this record.
        /// </summary>
        public IDictionary<PrimitiveValue, IdentifierAndCaption> EnumIdentifierAndCaptions => enumValueIdentifierAndCaptions;

        public IDictionary<string, PrimitiveValue> EnumValuesByIdentifier => enumIdentifierAndValue;

        /// <summary>
        /// The caption of the current value.
        /// </summary>
        public string Caption => Current?.Caption;

        /// <summary>
        /// The identifier of the current value.
        /// </summary>
        public string Identifier => Current?.Identifier;

        /// <summary>
        /// Null when the record has no value or its value is not in the list, so Caption and
        /// Identifier are then null too.
        /// </summary>
        private IdentifierAndCaption Current
        {
            get
            {
                PrimitiveValue value = Value;
                if (value == null)
                {
                    return null;
                }

                // Matched with PrimitiveValue.Equals over every entry instead of a keyed lookup,
                // so the key's hash code plays no part.
                return enumValueIdentifierAndCaptions
                    .Where(kvp => kvp.Key.Equals(value))
                    .Select(kvp => kvp.Value)
                    .FirstOrDefault();
            }
        }

        internal void AddEnumValue(PrimitiveValue value, ITextPropertyValue caption, string identifier)
        {
            // Adding a value again replaces its identifier and caption; an identifier given again
            // points to the newest value.
            enumValueIdentifierAndCaptions[value] = new IdentifierAndCaption(identifier, caption);
            enumIdentifierAndValue[identifier] = value;
        }

        internal void ClearEnumValues()
        {
            enumValueIdentifierAndCaptions.Clear();
            enumIdentifierAndValue.Clear();
        }

        public override bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            if (value == null)
            {
                validationResult = ValidationResult.ValueIsNull;
                return false;
            }

            // Uses the same Equals scan as Current: with only 0 and 1 added, a value of 7 gives
            // IllegalEnumValue.
            validationResult = enumValueIdentifierAndCaptions.Keys.Any(k => k.Equals(value))
                                   ? ValidationResult.Ok
                                   : ValidationResult.IllegalEnumValue;
            return validationResult == ValidationResult.Ok;
        }

        public override bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult)
        {
            return IsValid(value, out validationResult);
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            var otherEnum = other as Tea2PlusEnumRecord;
            // Compares the data type, the global enum and the bit position, but not the lists of
            // values.
            return otherEnum != null &&
                   PrimitiveDataType == otherEnum.PrimitiveDataType &&
                   GlobalId == otherEnum.GlobalId &&
                   StartBit == otherEnum.StartBit &&
                   BitSize == otherEnum.BitSize;
        }

        public override int GetHashCode()
        {
            // Built only from fields that DefinitionEquals also compares, so equal definitions
            // hash alike.
            return (int)PrimitiveDataType ^ (GlobalId == null ? 0 : GlobalId.GetHashCode());
        }

        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            // The copy gets its own storage from CloneStorage; BitField and parameter are not
            // carried over here.
            var record = CopyDefinition();
            record.clonedRecord = null;
            record.CloneStorage(this, rootRecord);
            return record;
        }

        internal override object CloneWithSameStorage()
        {
            var record = CopyDefinition();
            // Storage and BitField are both shared, so the copy reads and writes the same bytes or
            // bits as this record.
            record.storage = storage;
            record.clonedRecord = clonedRecord ?? this;
            record.parameter = parameter;
            record.BitField = BitField;
            return record;
        }

        private Tea2PlusEnumRecord CopyDefinition()
        {
            // Both dictionaries are copied into new ones, so a later AddEnumValue or
            // ClearEnumValues on one record leaves the other alone; the IdentifierAndCaption
            // entries themselves are shared.
            return new Tea2PlusEnumRecord
            {
                built = built,
                PrimitiveDataType = PrimitiveDataType,
                GlobalId = GlobalId,
                Name = Name,
                StartBit = StartBit,
                BitSize = BitSize,
                enumValueIdentifierAndCaptions = new Dictionary<PrimitiveValue, IdentifierAndCaption>(enumValueIdentifierAndCaptions),
                enumIdentifierAndValue = new Dictionary<string, PrimitiveValue>(enumIdentifierAndValue),
            };
        }

        #region XML

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            var ns = new NamespaceAppender(dataDefinitionVersion.Namespace);
            // Only refers to the global enum; its values are written by
            // ExportGlobalObjectsFromRecord.
            return new XElement(ns.Get("Enum"), new XAttribute(DataDef1_2.Attr.globalDataRef, GlobalId));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            // One EnumValue per dictionary entry, in the dictionary's enumeration order, each with
            // the raw value as an attribute plus its identifier, caption reference and default
            // caption.
            var internalToPhys = new XElement(GlbData1_3.Elem.InternalToPhys,
                enumValueIdentifierAndCaptions.Select(kvp =>
                    new XElement(GlbData1_3.Elem.EnumValue,
                                 new XAttribute(GlbData1_3.Attr.value, kvp.Key),
                                 new XElement(GlbData1_3.Elem.Text,
                                              new XElement(GlbData1_3.Elem.Identifier, kvp.Value.Identifier),
                                              new XElement(GlbData1_3.Elem.CaptionRef, kvp.Value.CaptionPropertyValue.CaptionRef),
                                              new XElement(GlbData1_3.Elem.Caption, kvp.Value.CaptionPropertyValue.DefaultValue)))));
            // Returned as a one-element sequence; the version is fixed at 1.0, and DataSize comes
            // from the data type.
            return new[]
            {
                new XElement(GlbData1_3.Elem.Enum,
                             new XAttribute(GlbData1_3.Attr.id, GlobalId),
                             new XAttribute(GlbData1_3.Attr.version, "1.0"),
                             new XElement(GlbData1_3.Elem.Name,
                                          new XElement(GlbData1_3.Elem.CaptionRef, Name == null ? 0 : Name.CaptionRef),
                                          new XElement(GlbData1_3.Elem.Caption, Name?.DefaultValue)),
                             new XElement(GlbData1_3.Elem.DataSize, DataSize),
                             internalToPhys)
            };
        }

        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.Enum))
            {
                throw new InvalidOperationException(string.Format("Trying to set Enum from {0}", item.Name.LocalName));
            }

            // The text of the Value child is an identifier. An unknown identifier throws
            // KeyNotFoundException, and a missing Value child gives a null key, which throws
            // ArgumentNullException.
            base.Value = enumIdentifierAndValue[(string)item.Element(XmlDefinition.Value.Elem.Value)];
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            // Writes the current value's identifier; with no value, or a value outside the list,
            // the Value element is empty.
            return new XElement(XmlDefinition.Value.Elem.Enum, new XElement(XmlDefinition.Value.Elem.Value, Identifier));
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }

        #endregion XML
    }

    internal sealed class Tea2PlusEnumRecordBuilder : IEnumRecordBuilder
    {
        /// <summary>
        /// The record that the builder's setters change, returned by both Record properties.
        /// </summary>
        private readonly Tea2PlusEnumRecord record;

        public Tea2PlusEnumRecordBuilder()
        {
            record = new Tea2PlusEnumRecord();
        }

        public Tea2PlusEnumRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusEnumRecord(parent);
        }

        /// <summary>
        /// The bool keeps this overload apart from the public constructor taking a parent, which
        /// would also accept an enum record.
        /// </summary>
        private Tea2PlusEnumRecordBuilder(Tea2PlusEnumRecord record, bool existing)
        {
            this.record = record;
        }

        /// <summary>
        /// A builder for an enum record that already exists, such as a bit field member.
        /// </summary>
        internal static Tea2PlusEnumRecordBuilder For(Tea2PlusEnumRecord record)
        {
            // Wraps the given record instead of creating one, so values added through the builder
            // go straight into that record.
            return new Tea2PlusEnumRecordBuilder(record, true);
        }

        public PrimitiveDataType DataType
        {
            get { return record.PrimitiveDataType; }
            set { record.PrimitiveDataType = value; }
        }

        public string GlobalId
        {
            get { return record.GlobalId; }
            set { record.GlobalId = value; }
        }

        public ITextPropertyValue Name
        {
            get { return record.Name; }
            set { record.Name = value; }
        }

        public void AddEnumValue(PrimitiveValue value, ITextPropertyValue caption, string identifier)
        {
            record.AddEnumValue(value, caption, identifier);
        }

        public void ClearEnumValues()
        {
            record.ClearEnumValues();
        }

        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusEnumRecord Record => record;
    }
}
