/*
 * A record made of named members, laid out one after the other in the order they were added. A
 * copy that shares the storage (a view, e.g. an element of an array of structs) holds views of
 * the members, moved along with it.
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
    /// A struct's members are serialized to JSON through the marked members list.
    /// </summary>
    [Serializable, Newtonsoft.Json.JsonObject]
    internal sealed class Tea2PlusStructRecord : Tea2PlusValueRecord, IStructRecord
    {
        /// <summary>
        /// The list order is the layout order, and it is also part of definition equality.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        private List<StructMemberRecord> members = new List<StructMemberRecord>();

        public Tea2PlusStructRecord()
        {
        }

        public Tea2PlusStructRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The parameter is set once and passed on to every member at that moment; members added
        /// later do not receive it here.
        /// </summary>
        public override Tea2PlusParameter Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                if (Parameter == null)
                {
                    parameter = value;
                    foreach (StructMemberRecord member in members)
                    {
                        member.ValueRecord.Parameter = value;
                    }
                }
            }
        }

        public override RecordType RecordType => RecordType.Struct;

        public override bool IsStruct => true;

        /// <summary>
        /// This is the plain sum of member sizes without padding. For example, members of 1 and 4
        /// bytes give 5, while LayoutContent may take more space for alignment.
        /// </summary>
        public override int DataSize => members.Sum(m => m.ValueRecord.DataSize);

        /// <summary>
        /// The value is the largest of the members' values, and 1 for an empty struct.
        /// </summary>
        internal override int NaturalPackingSize => members.Count == 0 ? 1 : members.Max(m => m.ValueRecord.NaturalPackingSize);

        public int Count => members.Count;

        /// <summary>
        /// A new dictionary is built on each call; ToDictionary throws ArgumentException when two
        /// members share an identifier.
        /// </summary>
        public IDictionary<string, IStructMemberRecord> Members
        {
            get { return members.ToDictionary(m => m.Identifier, m => (IStructMemberRecord)m); }
        }

        /// <summary>
        /// Single throws when no member, or more than one, has the name.
        /// </summary>
        public IStructMemberRecord this[string name] => members.Single(m => m.Identifier == name);

        public IStructMemberRecord this[int index] => members[index];

        /// <summary>
        /// Members are appended, so the order of Add calls sets the layout order.
        /// </summary>
        internal void Add(string name, TextPropertyValue caption, Tea2PlusValueRecord record)
        {
            members.Add(new StructMemberRecord(record, name, caption));
        }

        internal void Remove(string name)
        {
            // Every member with that name is removed, not only the first one.
            members.RemoveAll(m => m.Identifier == name);
        }

        internal void RemoveAll()
        {
            members.Clear();
        }

        public IEnumerator<IStructMemberRecord> GetEnumerator()
        {
            return members.Cast<IStructMemberRecord>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Storage

        /// <summary>
        /// The alignment is the largest member alignment, but never less than the layout's
        /// StructAlignment; an empty struct starts from 1.
        /// </summary>
        internal override int Alignment(DataLayout layout)
        {
            int alignment = members.Count == 0 ? 1 : members.Max(m => m.ValueRecord.Alignment(layout));
            return Math.Max(alignment, layout.StructAlignment);
        }

        /// <summary>
        /// Each member is laid out at the running offset, and its LayoutAt returns the offset after
        /// it. The space used is then passed through Align with the struct's alignment, so the
        /// returned end includes any tail padding Align adds.
        /// </summary>
        protected override int LayoutContent(int start, DataLayout layout)
        {
            int offset = start;
            foreach (StructMemberRecord member in members)
            {
                offset = member.ValueRecord.LayoutAt(offset, layout);
            }

            return start + Align(offset - start, Alignment(layout));
        }

        /// <summary>
        /// The storage is pushed to every member, so the whole tree reads and writes one storage.
        /// </summary>
        internal override void SetStorage(Tea2PlusStorage newStorage)
        {
            base.SetStorage(newStorage);
            foreach (StructMemberRecord member in members)
            {
                member.ValueRecord.SetStorage(newStorage);
            }
        }

        /// <summary>
        /// Members get the same shift, so they move together with the struct.
        /// </summary>
        internal override void SetShift(int shift)
        {
            base.SetShift(shift);
            foreach (StructMemberRecord member in members)
            {
                member.ValueRecord.SetShift(shift);
            }
        }

        /// <summary>
        /// After the base call makes this record an array element, the members take its storage and
        /// OffsetShift, so they address that element's bytes.
        /// </summary>
        internal override void SetAsArrayElement(Tea2PlusArrayRecord array, int index)
        {
            base.SetAsArrayElement(array, index);
            foreach (StructMemberRecord member in members)
            {
                member.ValueRecord.SetStorage(storage);
                member.ValueRecord.SetShift(OffsetShift);
            }
        }

        /// <summary>
        /// Leaves are collected depth first in member order.
        /// </summary>
        internal override IEnumerable<Tea2PlusValueRecord> Leaves()
        {
            return members.SelectMany(m => m.ValueRecord.Leaves());
        }

        #endregion Storage

        /// <summary>
        /// Members are built before the struct itself.
        /// </summary>
        public override void BuildParameterDefinition()
        {
            foreach (StructMemberRecord member in members)
            {
                member.ValueRecord.BuildParameterDefinition();
            }

            base.BuildParameterDefinition();
        }

        /// <summary>
        /// Equal definitions need the same member count, and the same identifiers with equal
        /// definitions in the same order; captions are not compared.
        /// </summary>
        public override bool DefinitionEquals(IValueRecord other)
        {
            var otherStruct = other as Tea2PlusStructRecord;
            if (otherStruct == null || otherStruct.Count != Count)
            {
                return false;
            }

            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].Identifier != otherStruct.members[i].Identifier ||
                    !members[i].ValueRecord.DefinitionEquals(otherStruct.members[i].ValueRecord))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // The hash XORs the count with the identifier hashes. It ignores order and member
            // types, which still agrees with DefinitionEquals.
            return members.Aggregate(Count, (hash, m) => hash ^ m.Identifier.GetHashCode());
        }

        /// <summary>
        /// Members are cloned against rootRecord, or against the new struct when none is given, so
        /// an independent copy becomes its own root. clonedRecord is null because the copy is no
        /// view.
        /// </summary>
        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            var record = new Tea2PlusStructRecord
            {
                built = built,
                clonedRecord = null
            };
            record.CloneStorage(this, rootRecord);
            record.members = members
                .Select(m => new StructMemberRecord(m.ValueRecord.Clone(rootRecord ?? record), m.Identifier, m.caption))
                .ToList();
            return record;
        }

        /// <summary>
        /// The copy is a view on the same storage, and its members are views too. The final
        /// SetShift gives every member this record's OffsetShift.
        /// </summary>
        internal override object CloneWithSameStorage()
        {
            var record = new Tea2PlusStructRecord
            {
                storage = storage,
                built = built,
                clonedRecord = clonedRecord ?? this,
                parameter = parameter
            };
            record.members = members
                .Select(m => new StructMemberRecord((Tea2PlusValueRecord)m.ValueRecord.CloneWithSameStorage(), m.Identifier, m.caption))
                .ToList();
            record.SetShift(OffsetShift);
            return record;
        }

        #region XML

        public override XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion)
        {
            var ns = new NamespaceAppender(dataDefinitionVersion.Namespace);
            // Each member is exported as a Member element with its name, in list order.
            return new XElement(ns.Get("Struct"),
                                members.Select(m => new XElement(ns.Get("Member"),
                                                                 new XAttribute(DataDef1_2.Attr.name, m.Identifier),
                                                                 m.ValueRecord.ExportDefinitionItem(dataDefinitionVersion))));
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return members.SelectMany(m => m.ValueRecord.ExportGlobalObjectsFromRecord());
        }

        /// <summary>
        /// Members are matched by their name attribute; an unknown name, or a Member element
        /// without exactly one child, makes Single throw. Members missing from the XML keep their
        /// current values.
        /// </summary>
        public override void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(XmlDefinition.Value.Elem.Struct))
            {
                throw new InvalidOperationException(string.Format("Trying to set Struct from {0}", item.Name.LocalName));
            }

            foreach (XElement memberElement in item.Elements(XmlDefinition.Value.Elem.Member))
            {
                var name = (string)memberElement.Attribute(XmlDefinition.Value.Attr.name);
                var member = members.Single(m => m.Identifier == name);
                member.ValueRecord.ImportValueItem(memberElement.Elements().Single());
            }
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            // Values are exported in member order, and useDefaultCaptions is passed on to every
            // member.
            return new XElement(XmlDefinition.Value.Elem.Struct,
                                members.Select(m => new XElement(XmlDefinition.Value.Elem.Member,
                                                                 new XAttribute(XmlDefinition.Value.Attr.name, m.Identifier),
                                                                 m.ValueRecord.ExportValueItem(useDefaultCaptions))));
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }

        #endregion XML
    }
}
