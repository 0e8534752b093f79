/*
 * A fixed number of bytes taken as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using RecordType = Torronix.ApciPlus.Architecture.ValueRecord.RecordType;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    /// <summary>
    /// Holds a byte array of a fixed length, Size, which the builder sets before the definition is
    /// built. Each write through Bytes pads or cuts the given array to Size, stores it with
    /// WriteCanonical, marks the storage as holding a value and reports a change. The indexer reads
    /// the whole array, changes one byte and writes all of it back through Bytes. In XML the
    /// definition is a Blob element carrying the size, and the value is Base64 text that import
    /// decodes back through Bytes.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusBlobRecord : Tea2PlusValueRecord, IBlobRecord
    {
        public Tea2PlusBlobRecord()
        {
        }

        public Tea2PlusBlobRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Set through the builder; it fixes DataSize and the length that every write of Bytes is
        /// padded or cut to.
        /// </summary>
        public int Size { get; internal set; }

        public override int DataSize => Size;

        public override RecordType RecordType => RecordType.Blob;

        public override bool IsBlob => true;

        public override Tea2PlusParameter Parameter
        {
            get { return parameter; }
            // Only the first non-null assignment takes effect; while a parameter is held, later
            // sets are ignored.
            set
            {
                if (Parameter == null)
                {
                    parameter = value;
                }
            }
        }

        public byte[] Bytes
        {
            // Null while the record holds no value; otherwise the bytes as ReadCanonical returns
            // them.
            get { return HasValue ? ReadCanonical() : null; }
            set
            {
                // A record whose definition is not built has no storage to write into, so the
                // write is refused.
                if (storage == null)
                {
                    throw new InvalidOperationException("The definition of the record is not built.");
                }

                // Copies into a fresh array of exactly Size bytes: with Size 4, {1,2,3,4,5,6} is
                // stored as {1,2,3,4} and {9} as {9,0,0,0}, so the caller's array is not kept.
                var bytes = new byte[Size];
                Array.Copy(value, bytes, Math.Min(value.Length, Size));
                WriteCanonical(bytes);
                storage.HasValue = true;
                // Raised on every write, without comparing with the bytes held before.
                SetValueChanged();
            }
        }

        public byte this[int index]
        {
            get { return Bytes[index]; }
            set
            {
                // With no value yet, starts from Size zero bytes, so setting index 2 of a 4-byte
                // blob stores {0,0,v,0}.
                byte[] bytes = Bytes ?? new byte[Size];
                bytes[index] = value;
                // The whole array goes back through Bytes, so a one-byte change gets the same
                // padding, storage marking and change notice.
                Bytes = bytes;
            }
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            var otherBlob = other as Tea2PlusBlobRecord;
            // Two blobs share a definition when their sizes match; GetHashCode returns Size to
            // agree with this.
            return otherBlob != null && otherBlob.Size == Size;
        }

        public override int GetHashCode()
        {
            return Size;
        }

        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            // The copy gets its own storage from CloneStorage; parameter and clonedRecord are not
            // carried over.
            var record = new Tea2PlusBlobRecord { built = built, Size = Size };
            record.CloneStorage(this, rootRecord);
            return record;
        }

        internal override object CloneWithSameStorage()
        {
            // Shares the storage object, so the copy reads and writes the same bytes; clonedRecord
            // points to the first record of a chain of such copies, not to an intermediate one.
            return new Tea2PlusBlobRecord
            {
                built = built,
                Size = Size,
                storage = storage,
                clonedRecord = clonedRecord ?? this,
                parameter = parameter
            };
        }

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            return new XElement(new NamespaceAppender(dataDefinitionVersion.Namespace).Get("Blob"),
                                new XAttribute(DataDef1_2.Attr.size, Size));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return Enumerable.Empty<XElement>();
        }

        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.Blob))
            {
                throw new InvalidOperationException(string.Format("Trying to set Blob from {0}", item.Name.LocalName));
            }

            // The decoded bytes go through Bytes, so text that decodes to another length is padded
            // or cut to Size.
            Bytes = Convert.FromBase64String((string)item);
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            // A record without a value exports empty text, which imports back as Size zero bytes.
            return new XElement(XmlDefinition.Value.Elem.Blob, Convert.ToBase64String(Bytes ?? new byte[0]));
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }

    internal sealed class Tea2PlusBlobRecordBuilder : IBlobRecordBuilder
    {
        /// <summary>
        /// The record under construction; the builder only sets its Size, and the same instance is
        /// returned by both Record properties.
        /// </summary>
        private readonly Tea2PlusBlobRecord record;

        public Tea2PlusBlobRecordBuilder()
        {
            record = new Tea2PlusBlobRecord();
        }

        public Tea2PlusBlobRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusBlobRecord(parent);
        }

        public int Size
        {
            get { return record.Size; }
            set { record.Size = value; }
        }

        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusBlobRecord Record => record;
    }
}
