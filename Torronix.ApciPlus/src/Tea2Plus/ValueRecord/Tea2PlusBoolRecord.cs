/*
 * A true/false value held in one byte (0 is false, anything else true), or in one bit of a bit
 * field.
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
    /// Reads and writes a boolean through the primitive record's Value, which stores it as a byte
    /// or as bits of a bit field, depending on the data type and on whether the record belongs to a
    /// bit field. Validation accepts any value that converts to bool. The definition matches any
    /// other boolean record. The XML value is a Boolean element holding true or false. The builder
    /// can replace the Boolean data type, and the base record then decodes and encodes with that
    /// type.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusBoolRecord : Tea2PlusPrimitiveRecord, IBoolRecord
    {
        public Tea2PlusBoolRecord()
        {
            PrimitiveDataType = PrimitiveDataType.Boolean;
        }

        public Tea2PlusBoolRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
            PrimitiveDataType = PrimitiveDataType.Boolean;
        }

        public override PrimitiveRecordType PrimitiveRecordType => PrimitiveRecordType.Boolean;

        public override bool IsBool => true;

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

        public override bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            // Null is rejected before any conversion is tried.
            if (value == null)
            {
                validationResult = ValidationResult.ValueIsNull;
                return false;
            }

            try
            {
                // The implicit conversion to bool is the test itself; a FormatException from it is
                // reported as NotABoolean, and any other exception escapes.
                bool unused = value;
                validationResult = ValidationResult.Ok;
            }
            catch (FormatException)
            {
                validationResult = ValidationResult.NotABoolean;
            }

            return validationResult == ValidationResult.Ok;
        }

        public override bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult)
        {
            // The context plays no part in whether a boolean is valid.
            return IsValid(value, out validationResult);
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            // Any two boolean records share a definition, whatever their data types.
            return other is Tea2PlusBoolRecord;
        }

        public override int GetHashCode()
        {
            return (int)PrimitiveDataType;
        }

        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            // The copy gets its own storage from CloneStorage; parameter and clonedRecord are not
            // carried over.
            var record = new Tea2PlusBoolRecord { built = built };
            record.CloneStorage(this, rootRecord);
            return record;
        }

        internal override object CloneWithSameStorage()
        {
            // Shares the storage object, so both records see the same value; clonedRecord points
            // to the first record of the chain.
            return new Tea2PlusBoolRecord
            {
                built = built,
                storage = storage,
                clonedRecord = clonedRecord ?? this,
                parameter = parameter
            };
        }

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            // No attributes are needed, since the size follows from the data type.
            return new XElement(new NamespaceAppender(dataDefinitionVersion.Namespace).Get("Boolean"));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return Enumerable.Empty<XElement>();
        }

        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.Boolean))
            {
                throw new InvalidOperationException(string.Format("Trying to set Boolean from {0}", item.Name.LocalName));
            }

            // XElement's bool conversion accepts true, false, 1 and 0 and throws FormatException
            // otherwise. The result is set through the base setter, which writes the byte or the
            // bit.
            base.Value = (bool)item;
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            // XElement writes the bool as the text true or false.
            return new XElement(XmlDefinition.Value.Elem.Boolean, (bool)Value);
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }

    internal sealed class Tea2PlusBoolRecordBuilder : IBoolRecordBuilder
    {
        /// <summary>
        /// The record under construction, returned by both Record properties.
        /// </summary>
        private readonly Tea2PlusBoolRecord record;

        public Tea2PlusBoolRecordBuilder()
        {
            record = new Tea2PlusBoolRecord();
        }

        public Tea2PlusBoolRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusBoolRecord(parent);
        }

        /// <summary>
        /// Lets a caller set a data type other than the Boolean set by the constructors, which
        /// changes the record's size and byte coding in the base record.
        /// </summary>
        public PrimitiveDataType DataType
        {
            get { return record.PrimitiveDataType; }
            set { record.PrimitiveDataType = value; }
        }

        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusBoolRecord Record => record;
    }
}
