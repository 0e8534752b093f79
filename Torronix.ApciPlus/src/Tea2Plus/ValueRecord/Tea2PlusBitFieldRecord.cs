/*
 * A number of DataSize bytes whose bits are split into named members; each member is an enum
 * record that takes Size bits from StartBit on (bit 0 is the least significant bit).
 */
using System;
using System.Collections;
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
    /// The value lives as Size bytes in the base storage. Each member is an enum record that has a
    /// back reference to this bit field, a start bit and a bit size. GetBits and SetBits read and
    /// change one span of bits as part of the whole number. The JSON attributes and OnDeserialized
    /// let a definition read from JSON rebuild itself.
    /// </summary>
    [Serializable, Newtonsoft.Json.JsonObject]
    internal sealed class Tea2PlusBitFieldRecord : Tea2PlusValueRecord, IBitFieldRecord
    {
        /// <summary>
        /// Order matters: DefinitionEquals compares members in pairs in list order, and the exports
        /// write them in this order. Identifiers must be unique, because the indexer, Members and
        /// ImportValueItem throw when a name matches more than one member.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private List<Tea2PlusBitFieldMemberRecord> members = new List<Tea2PlusBitFieldMemberRecord>();

        public Tea2PlusBitFieldRecord()
        {
        }

        public Tea2PlusBitFieldRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The size in bytes, not in bits. BitField holds the whole value only while Size is 8 or
        /// less; with more bytes, the first ones are shifted out of the ulong.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public int Size { get; internal set; }

        public override int DataSize => Size;

        internal override int NaturalPackingSize => Size;

        /// <summary>
        /// True because BitField and SetBits treat the first byte as the most significant one.
        /// </summary>
        internal override bool IsByteOrderDependent => true;

        public override RecordType RecordType => RecordType.BitField;

        public override bool IsBitField => true;

        /// <summary>
        /// The setter acts only once: after a parameter is set, later assignments, null included,
        /// are ignored. The first parameter is also passed to each member that exists at that time.
        /// </summary>
        public override Tea2PlusParameter Parameter
        {
            get { return parameter; }
            set
            {
                if (Parameter == null)
                {
                    parameter = value;
                    foreach (Tea2PlusBitFieldMemberRecord member in members)
                    {
                        member.Record.Parameter = value;
                    }
                }
            }
        }

        /// <summary>
        /// All bits as one number.
        /// </summary>
        public ulong BitField
        {
            // Packs the canonical bytes with the first byte most significant: the bytes 0x12, 0x34
            // give 0x1234. A record with no value reports 0, the same as an all-zero value.
            get
            {
                if (!HasValue)
                {
                    return 0;
                }

                return ReadCanonical().Aggregate(0UL, (value, b) => (value << 8) | b);
            }
        }

        /// <summary>
        /// Builds a new dictionary on each call, so changing the dictionary does not change the
        /// members. ToDictionary throws if two members share an identifier.
        /// </summary>
        public IDictionary<string, IBitFieldMemberRecord> Members
        {
            get { return members.ToDictionary(m => m.Identifier, m => (IBitFieldMemberRecord)m); }
        }

        /// <summary>
        /// Single throws when no member, or more than one member, has the name.
        /// </summary>
        public IBitFieldMemberRecord this[string name] => members.Single(m => m.Identifier == name);

        public IEnumerator<IBitFieldMemberRecord> GetEnumerator()
        {
            return members.Cast<IBitFieldMemberRecord>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The member is an unsigned 64-bit enum record whose parent is this bit field. It is added
        /// at the end of the list and returned, so the builder can fill in its enumeration.
        /// </summary>
        internal Tea2PlusEnumRecord AddMember(string identifier, TextPropertyValue caption, int startBit, int size)
        {
            var record = new Tea2PlusEnumRecord(this)
            {
                BitField = this,
                StartBit = startBit,
                BitSize = size,
                PrimitiveDataType = PrimitiveDataType.Unsigned64Bit
            };
            members.Add(new Tea2PlusBitFieldMemberRecord(record, identifier, caption));
            return record;
        }

        /// <summary>
        /// Removes every member with the identifier. An identifier that matches nothing leaves the
        /// list as it is.
        /// </summary>
        internal void Remove(string identifier)
        {
            members.RemoveAll(m => m.Identifier == identifier);
        }

        internal void RemoveAll()
        {
            members.Clear();
        }

        /// <summary>
        /// A bit field read from JSON is a built definition: its members take their bits from it.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            members.ForEach(m => m.Record.BitField = this);
            BuildParameterDefinition();
        }

        /// <summary>
        /// The Size &gt;= 64 test is needed because C# masks a ulong shift count to 6 bits, so 1UL
        /// &lt;&lt; 64 would be 1 and the mask would come out 0. Example: with BitField 0x1234,
        /// GetBits(4, 8) computes 0x1234 &gt;&gt; 4 = 0x123, and 0x123 &amp; 0xFF = 0x23.
        /// </summary>
        internal ulong GetBits(int startBit, int size)
        {
            ulong mask = size >= 64 ? ulong.MaxValue : (1UL << size) - 1;
            return (BitField >> startBit) & mask;
        }

        /// <summary>
        /// Changes only the chosen bits and keeps all the others; bits of value above size are
        /// dropped. Example: with BitField 0x1234, SetBits(4, 4, 0xA) clears the bits under 0xF0,
        /// which gives 0x1204, then ORs in 0xA0, which gives 0x12A4.
        /// </summary>
        internal void SetBits(int startBit, int size, ulong value)
        {
            ulong mask = size >= 64 ? ulong.MaxValue : (1UL << size) - 1;
            ulong bits = (BitField & ~(mask << startBit)) | ((value & mask) << startBit);
            var bytes = new byte[Size];
            // Fills the bytes from the last one back, mirroring BitField, so that 0x12A4 with Size
            // 2 becomes the bytes 0x12, 0xA4 and reads back as the same number.
            for (int i = Size - 1; i >= 0; i--)
            {
                bytes[i] = (byte)bits;
                bits >>= 8;
            }

            WriteCanonical(bytes);
        }

        /// <summary>
        /// Members get the same storage, so they keep working on this record's bytes after the
        /// storage is replaced.
        /// </summary>
        internal override void SetStorage(Tea2PlusStorage newStorage)
        {
            base.SetStorage(newStorage);
            foreach (Tea2PlusBitFieldMemberRecord member in members)
            {
                member.Record.SetStorage(newStorage);
            }
        }

        /// <summary>
        /// Compares the size, the member count, and each identifier and member definition in list
        /// order. Captions are not compared.
        /// </summary>
        public override bool DefinitionEquals(IValueRecord other)
        {
            var otherBitField = other as Tea2PlusBitFieldRecord;
            return otherBitField != null &&
                   otherBitField.Size == Size &&
                   otherBitField.members.Count == members.Count &&
                   members.Zip(otherBitField.members, (a, b) => a.Identifier == b.Identifier && a.Record.DefinitionEquals(b.Record)).All(x => x);
        }

        /// <summary>
        /// XOR does not depend on order and takes only Size and the identifiers, so records that
        /// DefinitionEquals finds equal get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return members.Aggregate(Size, (hash, m) => hash ^ m.Identifier.GetHashCode());
        }

        /// <summary>
        /// The members are cloned against rootRecord, or against the new record when this record is
        /// the root of the clone, so they join the copied tree and its copied storage.
        /// </summary>
        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            var record = new Tea2PlusBitFieldRecord { built = built, Size = Size };
            record.CloneStorage(this, rootRecord);
            record.CopyMembers(this, m => (Tea2PlusEnumRecord)m.Record.Clone(rootRecord ?? record));
            return record;
        }

        /// <summary>
        /// Shares the storage instead of copying it. clonedRecord points to the first record of a
        /// chain of clones. The parameter is copied straight into the field, past the once-only
        /// setter, and SetShift keeps this record's offset.
        /// </summary>
        internal override object CloneWithSameStorage()
        {
            var record = new Tea2PlusBitFieldRecord
            {
                built = built,
                Size = Size,
                storage = storage,
                clonedRecord = clonedRecord ?? this,
                parameter = parameter
            };
            record.CopyMembers(this, m => (Tea2PlusEnumRecord)m.Record.CloneWithSameStorage());
            record.SetShift(OffsetShift);
            return record;
        }

        /// <summary>
        /// Replaces the member list and points each copied record back to this bit field, not to
        /// the source. The caption object is shared, not copied.
        /// </summary>
        private void CopyMembers(Tea2PlusBitFieldRecord source, Func<Tea2PlusBitFieldMemberRecord, Tea2PlusEnumRecord> copy)
        {
            members = source.members.Select(m =>
            {
                Tea2PlusEnumRecord record = copy(m);
                record.BitField = this;
                return new Tea2PlusBitFieldMemberRecord(record, m.Identifier, m.caption);
            }).ToList();
        }

        /// <summary>
        /// Writes one Member element per member, holding its name, start bit and bit size, with the
        /// member's own enum definition nested inside.
        /// </summary>
        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            var ns = new NamespaceAppender(dataDefinitionVersion.Namespace);
            return new XElement(ns.Get("BitField"),
                                new XAttribute(DataDef1_2.Attr.size, Size),
                                members.Select(m => new XElement(ns.Get("Member"),
                                                                 new XAttribute(DataDef1_2.Attr.name, m.Identifier),
                                                                 new XAttribute(DataDef1_2.Attr.startBit, m.StartBit),
                                                                 new XAttribute(DataDef1_2.Attr.size, m.Size),
                                                                 m.Record.ExportDefinitionItem(dataDefinitionVersion))));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return members.SelectMany(m => m.Record.ExportGlobalObjectsFromRecord());
        }

        /// <summary>
        /// Throws on any element other than BitField. Each Member element updates the member it
        /// names, and an unknown name makes Single throw. Members absent from the XML keep their
        /// current values.
        /// </summary>
        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.BitField))
            {
                throw new InvalidOperationException(string.Format("Trying to set BitField from {0}", item.Name.LocalName));
            }

            foreach (XElement memberElement in item.Elements(XmlDefinition.Value.Elem.Member))
            {
                var name = (string)memberElement.Attribute(XmlDefinition.Value.Attr.name);
                // The member element must hold exactly one child, the value of the enum record, or
                // Single throws.
                members.Single(m => m.Identifier == name).Record.ImportValueItem(memberElement.Elements().Single());
            }
        }

        /// <summary>
        /// Writes the members in list order, which is the same order ImportValueItem reads them
        /// back by name.
        /// </summary>
        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            return new XElement(XmlDefinition.Value.Elem.BitField,
                                members.Select(m => new XElement(XmlDefinition.Value.Elem.Member,
                                                                 new XAttribute(XmlDefinition.Value.Attr.name, m.Identifier),
                                                                 m.Record.ExportValueItem(useDefaultCaptions))));
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }

    /// <summary>
    /// One member of a bit field: its bits as an enum record.
    /// </summary>
    [Serializable]
    internal sealed class Tea2PlusBitFieldMemberRecord : IBitFieldMemberRecord
    {
        /// <summary>
        /// Kept as the TextPropertyValue itself so that CopyMembers can hand the same caption to
        /// the copies; Caption gives its text, or null when there is none.
        /// </summary>
        internal readonly TextPropertyValue caption;

        /// <summary>
        /// Json.NET builds a member through this constructor, matching the JSON properties to the
        /// parameter names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        internal Tea2PlusBitFieldMemberRecord(Tea2PlusEnumRecord record, string identifier, TextPropertyValue caption)
        {
            Record = record;
            Identifier = identifier;
            this.caption = caption;
        }

        internal Tea2PlusEnumRecord Record { get; }

        public IPrimitiveRecord ValueRecord => Record;

        public IEnumRecord EnumRecord => Record;

        /// <summary>
        /// Always null, because each member is an enum record and never a scalar one.
        /// </summary>
        public IScalarRecord ScalarRecord => null;

        public string Identifier { get; }

        public string Caption => caption?.ToString();

        public int StartBit => Record.StartBit;

        public int Size => Record.BitSize;
    }

    /// <summary>
    /// Keeps the builders and the identifiers in parallel lists, one index per member, so Remove
    /// can drop both entries together.
    /// </summary>
    internal sealed class Tea2PlusBitFieldRecordBuilder : IBitFieldRecordBuilder
    {
        private readonly Tea2PlusBitFieldRecord record;
        private readonly List<IEnumRecordBuilder> builders = new List<IEnumRecordBuilder>();
        private readonly List<string> identifiers = new List<string>();

        public Tea2PlusBitFieldRecordBuilder()
        {
            record = new Tea2PlusBitFieldRecord();
        }

        public Tea2PlusBitFieldRecordBuilder(Tea2PlusValueRecord parent)
        {
            record = new Tea2PlusBitFieldRecord(parent);
        }

        /// <summary>
        /// Sets the size in bytes on the record being built, so it should be set before members are
        /// added at start bits above 8.
        /// </summary>
        public int DataSize
        {
            get { return record.Size; }
            set { record.Size = value; }
        }

        /// <summary>
        /// A text that is not a TextPropertyValue becomes a null caption.
        /// </summary>
        public IEnumRecordBuilder AddRecordAndEnumeration(string identifier, ITextPropertyValue text, int startbit, int size)
        {
            var builder = Tea2PlusEnumRecordBuilder.For(record.AddMember(identifier, text as TextPropertyValue, startbit, size));
            builders.Add(builder);
            identifiers.Add(identifier);
            return builder;
        }

        /// <summary>
        /// Walks the list backwards so RemoveAt does not shift the indexes not yet checked; every
        /// entry with the name is removed from the record and from both lists.
        /// </summary>
        public void Remove(string name)
        {
            record.Remove(name);
            for (int index = identifiers.Count - 1; index >= 0; index--)
            {
                if (identifiers[index] == name)
                {
                    identifiers.RemoveAt(index);
                    builders.RemoveAt(index);
                }
            }
        }

        public void RemoveAll()
        {
            record.RemoveAll();
            builders.Clear();
            identifiers.Clear();
        }

        public IEnumerator<IEnumRecordBuilder> GetEnumerator()
        {
            return builders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The interface view returns the same record as the typed Record property.
        /// </summary>
        IValueRecord IValueRecordBuilder.Record => record;

        public Tea2PlusBitFieldRecord Record => record;
    }
}
