/*
 * A text of at most MaxBytes bytes in its encoding (UTF-8, UTF-16 or ISO 8859-1); shorter texts
 * are padded with zero bytes. InputValidation, when given, is a regular expression a new text
 * must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// A string record's slot in the storage has the fixed size MaxBytes whatever text it holds.
    /// PrimitiveDataType chooses the encoding used to measure the text.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusStringRecord : Tea2PlusPrimitiveRecord, IStringRecord
    {
        /// <summary>
        /// The limit counts encoded bytes, not characters, and it is also the DataSize used for
        /// layout.
        /// </summary>
        private int maxBytes;

        public Tea2PlusStringRecord()
        {
            // UTF-8 is the default until a builder sets another DataType.
            PrimitiveDataType = PrimitiveDataType.Utf8;
        }

        public Tea2PlusStringRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
            PrimitiveDataType = PrimitiveDataType.Utf8;
        }

        public override PrimitiveRecordType PrimitiveRecordType => PrimitiveRecordType.String;

        public override bool IsString => true;

        /// <summary>
        /// The parameter can be set only once: while one is set, later assignments are ignored.
        /// </summary>
        public override Tea2PlusParameter Parameter
        {
            get { return parameter; }
            set
            {
                if (Parameter == null)
                {
                    parameter = value;
                }
            }
        }

        public int MaxBytes
        {
            get { return maxBytes; }
            internal set { maxBytes = value; }
        }

        public string InputValidation { get; internal set; }

        /// <summary>
        /// This is the capacity rather than the length of the current text, so the layout does not
        /// change when the value changes.
        /// </summary>
        public override int DataSize => maxBytes;

        /// <summary>
        /// The length is counted in the record's encoding, and null counts as empty, so it gives 0.
        /// For example, "äb" is 3 bytes in UTF-8, 4 in UTF-16 and 2 in ISO 8859-1.
        /// </summary>
        public uint GetStorageSize(string value)
        {
            return (uint)GetEncoding().GetByteCount(value ?? string.Empty);
        }

        private Encoding GetEncoding()
        {
            // UTF-16 is written big-endian, and every data type other than Utf16 and Iso8859_1
            // falls back to UTF-8.
            switch (PrimitiveDataType)
            {
                case PrimitiveDataType.Utf16:
                    return Encoding.BigEndianUnicode;
                case PrimitiveDataType.Iso8859_1:
                    return Encoding.GetEncoding("iso-8859-1");
                default:
                    return Encoding.UTF8;
            }
        }

        /// <summary>
        /// The checks run in order: null, then byte length, then pattern, and the first failure
        /// decides the result. With maxBytes 4, "äbc" is 4 UTF-8 bytes and passes, while "äbcd" is
        /// 5 bytes and fails on length before the pattern is tried. Regex.IsMatch succeeds on a
        /// match anywhere in the text, so only an anchored pattern constrains the whole text.
        /// </summary>
        public override bool IsValid(PrimitiveValue value, out ValidationResult validationResult)
        {
            if (value == null)
            {
                validationResult = ValidationResult.ValueIsNull;
            }
            else if (GetStorageSize(value) > maxBytes)
            {
                validationResult = ValidationResult.InvalidStringLength;
            }
            else if (!string.IsNullOrEmpty(InputValidation) && !Regex.IsMatch(value, InputValidation))
            {
                validationResult = ValidationResult.InputValidationMismatch;
            }
            else
            {
                validationResult = ValidationResult.Ok;
            }

            return validationResult == ValidationResult.Ok;
        }

        /// <summary>
        /// The context plays no part in string validation.
        /// </summary>
        public override bool IsValid(PrimitiveValue value, IParameterContext context, out ValidationResult validationResult)
        {
            return IsValid(value, out validationResult);
        }

        /// <summary>
        /// Only the encoding, size and pattern are compared; the value and the parameter are not.
        /// </summary>
        public override bool DefinitionEquals(IValueRecord other)
        {
            var otherString = other as Tea2PlusStringRecord;
            return otherString != null &&
                   PrimitiveDataType == otherString.PrimitiveDataType &&
                   maxBytes == otherString.maxBytes &&
                   InputValidation == otherString.InputValidation;
        }

        /// <summary>
        /// The hash uses data type and size only, so records that DefinitionEquals calls equal get
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)PrimitiveDataType ^ maxBytes;
        }

        /// <summary>
        /// The new record gets a copy of the definition, and CloneStorage supplies its storage for
        /// the given root.
        /// </summary>
        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            var record = CopyDefinition();
            record.CloneStorage(this, rootRecord);
            return record;
        }

        /// <summary>
        /// The copy is a view on the same storage object. clonedRecord keeps pointing at the first
        /// record that was not itself a view, so a view of a view still refers back to it.
        /// </summary>
        internal override object CloneWithSameStorage()
        {
            var record = CopyDefinition();
            record.storage = storage;
            record.clonedRecord = clonedRecord ?? this;
            record.parameter = parameter;
            return record;
        }

        /// <summary>
        /// Only definition fields are copied; storage, parent and parameter are left unset.
        /// </summary>
        private Tea2PlusStringRecord CopyDefinition()
        {
            return new Tea2PlusStringRecord
            {
                built = built,
                PrimitiveDataType = PrimitiveDataType,
                maxBytes = maxBytes,
                InputValidation = InputValidation
            };
        }

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            var ns = new NamespaceAppender(dataDefinitionVersion.Namespace);
            // The datatype attribute is the enum name in lower case, for example Utf16 becomes
            // "utf16".
            var element = new XElement(ns.Get("String"),
                                       new XAttribute(DataDef1_2.Attr.datatype, PrimitiveDataType.ToString().ToLowerInvariant()),
                                       new XAttribute(DataDef1_2.Attr.size, maxBytes));
            // The inputValidation attribute is written only when a pattern exists.
            if (!string.IsNullOrEmpty(InputValidation))
            {
                element.Add(new XAttribute(DataDef1_2.Attr.inputValidation, InputValidation));
            }

            return element;
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            // A string record defines no global objects.
            return Enumerable.Empty<XElement>();
        }

        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.String))
            {
                throw new InvalidOperationException(string.Format("Trying to set String from {0}", item.Name.LocalName));
            }

            // The explicit string conversion of an XElement yields its text content, which is
            // assigned through the base Value setter.
            base.Value = (string)item;
        }

        /// <summary>
        /// useDefaultCaptions has no effect here, because a string has no captions.
        /// </summary>
        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            return new XElement(XmlDefinition.Value.Elem.String, (string)Value);
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }

    /// <summary>
    /// The builder writes each property straight into the record it created, so Record returns what
    /// was set.
    /// </summary>
    internal sealed class Tea2PlusStringRecordBuilder : IStringRecordBuilder
    {
        private readonly Tea2PlusStringRecord record;

        public Tea2PlusStringRecordBuilder()
        {
            record = new Tea2PlusStringRecord();
        }

        public Tea2PlusStringRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusStringRecord(parent);
        }

        public PrimitiveDataType DataType
        {
            get { return record.PrimitiveDataType; }
            set { record.PrimitiveDataType = value; }
        }

        /// <summary>
        /// DataSize maps to MaxBytes, the byte capacity.
        /// </summary>
        public int DataSize
        {
            get { return record.MaxBytes; }
            set { record.MaxBytes = value; }
        }

        public string InputValidation
        {
            get { return record.InputValidation; }
            set { record.InputValidation = value; }
        }

        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusStringRecord Record => record;
    }
}
