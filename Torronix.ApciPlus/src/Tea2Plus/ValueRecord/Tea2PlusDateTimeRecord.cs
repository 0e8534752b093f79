/*
 * A point in time held in eight bytes (DateTime in its binary form), for example the time stamps
 * an ECU keeps in the extended data of a fault.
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
    /// Holds a DateTime through the primitive record's Value, which stores it as the eight bytes of
    /// DateTime.ToBinary, so the kind (UTC, local or unspecified) travels with the ticks. Only a
    /// null value fails validation. XML import and export go through XElement's DateTime
    /// conversion, and import does not check the element name as the other records do.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusDateTimeRecord : Tea2PlusPrimitiveRecord, IDateTimeRecord
    {
        public Tea2PlusDateTimeRecord()
        {
            // Fixes the data type, so the base record gives it 8 bytes and treats it as dependent
            // on byte order.
            PrimitiveDataType = PrimitiveDataType.DateTime;
        }

        public override PrimitiveRecordType PrimitiveRecordType => PrimitiveRecordType.DateTime;

        public override bool IsDateTime => true;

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
            // Any non-null value passes; whether it holds a DateTime is not checked here.
            validationResult = value == null ? ValidationResult.ValueIsNull : ValidationResult.Ok;
            return validationResult == ValidationResult.Ok;
        }

        public override bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult)
        {
            return IsValid(value, out validationResult);
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            // Any two date-time records share a definition.
            return other is Tea2PlusDateTimeRecord;
        }

        public override int GetHashCode()
        {
            return (int)PrimitiveDataType;
        }

        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            // The copy gets its own storage from CloneStorage; parameter and clonedRecord are not
            // carried over.
            var record = new Tea2PlusDateTimeRecord { built = built };
            record.CloneStorage(this, rootRecord);
            return record;
        }

        internal override object CloneWithSameStorage()
        {
            // Shares the storage object, so both records see the same time; clonedRecord points to
            // the first record of the chain.
            return new Tea2PlusDateTimeRecord
            {
                built = built,
                storage = storage,
                clonedRecord = clonedRecord ?? this,
                parameter = parameter
            };
        }

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            return new XElement(new NamespaceAppender(dataDefinitionVersion.Namespace).Get("DateTime"));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return Enumerable.Empty<XElement>();
        }

        public override void ImportValueItem(XElement item)
        {
            // The element's name is not checked; its text is parsed by XElement's DateTime
            // conversion, which throws FormatException when the text is not an XML date-time.
            base.Value = (DateTime)item;
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            // Written in XML date-time form, under the value namespace.
            return new XElement(XmlDefinition.Value.Namespace + "DateTime", (DateTime)Value);
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }
}
