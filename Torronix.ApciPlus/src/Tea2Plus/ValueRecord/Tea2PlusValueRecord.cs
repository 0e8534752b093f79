/*
 * Base of the Tea2Plus value records. A tree of records (struct members, array element types, bit
 * field members) describes the layout of a parameter's data; the root record owns the storage
 * with the bytes, and every record reads and writes its own range of it. The range of a record is
 * its offset in the laid-out root plus a shift: an element of an array is a view, a copy of the
 * element type that shares the storage and is shifted by the index times the element stride.
 * Data goes in and out as bytes in a given layout (SetData, GetData); ChangeDataLayout moves the
 * values to another layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using RecordType = Torronix.ApciPlus.Architecture.ValueRecord.RecordType;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    [Serializable]
    internal abstract class Tea2PlusValueRecord : IValueRecord, IImportExportParameterValueRecord, IValueRecordStorageOffset
    {
        /// <summary>
        /// The storage shared by the whole tree; null until the definition is built or data set.
        /// </summary>
        [JsonIgnore]
        protected internal Tea2PlusStorage storage;

        protected internal bool built;

        /// <summary>
        /// For a view: the record of the definition it was copied from; null for a definition.
        /// </summary>
        [JsonIgnore]
        protected internal Tea2PlusValueRecord clonedRecord;

        [JsonIgnore]
        protected internal Tea2PlusParameter parameter;

        private int storageOffset;
        private int storageSize;
        private int offsetShift;
        private Tea2PlusArrayRecord containingArray;
        private int arrayIndex;

        protected Tea2PlusValueRecord()
        {
        }

        protected Tea2PlusValueRecord(Tea2PlusValueRecord parent)
        {
            Parent = parent;
        }

        /// <summary>
        /// The record this one is part of, as given when it was built; null for a root.
        /// </summary>
        [JsonIgnore]
        internal Tea2PlusValueRecord Parent { get; private set; }

        public abstract Tea2PlusParameter Parameter { get; set; }

        public virtual RecordType RecordType => RecordType.Primitive;

        public virtual bool IsPrimitive => false;

        public virtual bool IsStruct => false;

        public virtual bool IsArray => false;

        public virtual bool IsMatrix => false;

        public virtual bool IsAxis => false;

        public virtual bool IsBitField => false;

        public virtual bool IsBlob => false;

        public bool HasValue => storage != null && storage.HasValue;

        public abstract int DataSize { get; }

        /// <summary>
        /// The size a record of this kind wants to be aligned to (its largest primitive).
        /// </summary>
        internal virtual int NaturalPackingSize => 1;

        #region Storage ranges

        public int RecordOffset => CalculateRecordOffset();

        protected virtual int CalculateRecordOffset()
        {
            storage?.EnsureLayout();
            return Definition.storageOffset + offsetShift;
        }

        /// <summary>
        /// The size of the record in the storage, padding included.
        /// </summary>
        internal int StorageDataSize
        {
            get
            {
                if (storage == null)
                {
                    return CalculateSize(new DataLayout(true));
                }

                storage.EnsureLayout();
                return Definition.storageSize;
            }
        }

        private Tea2PlusValueRecord Definition => clonedRecord ?? this;

        /// <summary>
        /// Places the record at the first offset from offset that its alignment allows and returns
        /// the offset after it.
        /// </summary>
        internal int LayoutAt(int offset, DataLayout layout)
        {
            int start = Align(offset, Alignment(layout));
            storageOffset = start;
            int end = LayoutContent(start, layout);
            storageSize = end - start;
            return end;
        }

        /// <summary>
        /// Lays out what the record holds from start on and returns the offset after it.
        /// </summary>
        protected virtual int LayoutContent(int start, DataLayout layout)
        {
            return start + DataSize;
        }

        internal virtual int Alignment(DataLayout layout)
        {
            int packing = NaturalPackingSize;
            if (packing >= 8)
            {
                return layout.Alignment8;
            }

            if (packing >= 4)
            {
                return layout.Alignment4;
            }

            if (packing >= 2)
            {
                return layout.Alignment2;
            }

            return 1;
        }

        protected static int Align(int offset, int alignment)
        {
            return alignment <= 1 ? offset : (offset + alignment - 1) / alignment * alignment;
        }

        private int CalculateSize(DataLayout layout)
        {
            return LayoutAtCopy(layout);
        }

        private int LayoutAtCopy(DataLayout layout)
        {
            int savedOffset = storageOffset;
            int savedSize = storageSize;
            int size = LayoutAt(0, layout) - storageOffset;
            storageOffset = savedOffset;
            storageSize = savedSize;
            return size;
        }

        /// <summary>
        /// Makes this view stand for element index of array.
        /// </summary>
        internal virtual void SetAsArrayElement(Tea2PlusArrayRecord array, int index)
        {
            containingArray = array;
            arrayIndex = index;
            storage = array.storage;
            offsetShift = array.ShiftOf(index);
        }

        /// <summary>
        /// Moves this view, and the views it holds, by shift bytes.
        /// </summary>
        internal virtual void SetShift(int shift)
        {
            offsetShift = shift;
        }

        internal int OffsetShift => offsetShift;

        /// <summary>
        /// The array this view is an element of, and its index there.
        /// </summary>
        protected int GetArrayAndOffset(ref Tea2PlusArrayRecord arrayRecord)
        {
            arrayRecord = containingArray;
            return arrayIndex;
        }

        /// <summary>
        /// Gives a clone its own storage (rootRecord null: a copy of this record's bytes) or the
        /// storage of the root it becomes part of.
        /// </summary>
        internal void CloneStorage(Tea2PlusValueRecord source, Tea2PlusValueRecord rootRecord)
        {
            if (rootRecord != null)
            {
                storage = rootRecord.storage;
            }
            else if (source.storage != null)
            {
                storage = new Tea2PlusStorage(this, source.storage, source.RecordOffset, source.StorageDataSize);
            }
        }

        /// <summary>
        /// Lets the records of the tree below use the storage.
        /// </summary>
        internal virtual void SetStorage(Tea2PlusStorage newStorage)
        {
            storage = newStorage;
        }

        /// <summary>
        /// The records that hold values, in storage order (array elements as views).
        /// </summary>
        internal virtual IEnumerable<Tea2PlusValueRecord> Leaves()
        {
            yield return this;
        }

        /// <summary>
        /// Whether the bytes of the record follow the byte order of the layout (numbers do, texts
        /// and blobs do not).
        /// </summary>
        internal virtual bool IsByteOrderDependent => false;

        #endregion Storage ranges

        #region Change tracking

        public virtual bool IsValueChanged => storage != null && storage.IsChanged(RecordOffset, StorageDataSize);

        public virtual void ResetValueChanged()
        {
            storage?.SetChanged(RecordOffset, StorageDataSize, false);
        }

        public virtual void SetValueChanged()
        {
            storage?.SetChanged(RecordOffset, StorageDataSize, true);
        }

        #endregion Change tracking

        #region Data

        /// <summary>
        /// Completes the definition: the root record gets its storage, laid out big-endian and
        /// packed until data in another layout is set.
        /// </summary>
        public virtual void BuildParameterDefinition()
        {
            built = true;
            if (Parent == null && storage == null)
            {
                SetStorage(new Tea2PlusStorage(this, new DataLayout(true)));
            }
        }

        /// <summary>
        /// The bytes of this record in the current layout.
        /// </summary>
        public byte[] GetData(out DataLayout dataLayout)
        {
            EnsureStorage();
            dataLayout = storage.Layout;
            return storage.Read(RecordOffset, StorageDataSize);
        }

        /// <summary>
        /// Takes the bytes of this record, given in dataLayout; the record changes to that layout
        /// first when it is laid out otherwise.
        /// </summary>
        public void SetData(byte[] data, DataLayout dataLayout)
        {
            EnsureStorage();
            if (storage.Layout != dataLayout)
            {
                ChangeDataLayout(dataLayout);
            }

            storage.Write(RecordOffset, data, StorageDataSize);
            storage.HasValue = true;
        }

        /// <summary>
        /// Moves all values of the tree to another layout.
        /// </summary>
        public void ChangeDataLayout(DataLayout dataLayout)
        {
            EnsureStorage();
            if (storage.Layout == dataLayout)
            {
                return;
            }

            Tea2PlusValueRecord root = storage.RootRecord;
            List<byte[]> values = root.Leaves().Select(l => l.ReadCanonical()).ToList();
            storage.ChangeLayout(dataLayout);
            int i = 0;
            foreach (Tea2PlusValueRecord leaf in root.Leaves())
            {
                leaf.WriteCanonical(values[i++]);
            }
        }

        private void EnsureStorage()
        {
            if (storage == null)
            {
                SetStorage(new Tea2PlusStorage(this, new DataLayout(true)));
            }
        }

        /// <summary>
        /// The bytes of the record in big-endian order, whatever the layout.
        /// </summary>
        internal byte[] ReadCanonical()
        {
            byte[] bytes = storage.Read(RecordOffset, DataSize);
            if (IsByteOrderDependent && !storage.Layout.IsBigEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }

        internal void WriteCanonical(byte[] bytes)
        {
            var copy = (byte[])bytes.Clone();
            if (IsByteOrderDependent && !storage.Layout.IsBigEndian)
            {
                Array.Reverse(copy);
            }

            storage.Write(RecordOffset, copy, DataSize);
        }

        #endregion Data

        #region Cloning

        public object Clone()
        {
            return Clone(null);
        }

        /// <summary>
        /// A copy of the definition and the values; rootRecord is the root of the copy this record
        /// becomes part of, null when it is the root itself.
        /// </summary>
        internal abstract Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord);

        /// <summary>
        /// A view of the same data: it shares the storage.
        /// </summary>
        internal abstract object CloneWithSameStorage();

        #endregion Cloning

        #region Equality

        public abstract bool DefinitionEquals(IValueRecord other);

        public virtual bool Equals(IValueRecord other)
        {
            var record = other as Tea2PlusValueRecord;
            if (record == null || !DefinitionEquals(other))
            {
                return false;
            }

            if (HasValue != record.HasValue)
            {
                return false;
            }

            return !HasValue || Leaves().Select(l => l.ReadCanonical()).SelectMany(b => b)
                                   .SequenceEqual(record.Leaves().Select(l => l.ReadCanonical()).SelectMany(b => b));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IValueRecord);
        }

        public override int GetHashCode()
        {
            return DataSize;
        }

        protected static bool EqualsWithNull(object first, object second)
        {
            return first == null ? second == null : first.Equals(second);
        }

        #endregion Equality

        #region XML

        XElement IImportExportParameterValueRecord.ExportDefinitionItem()
        {
            return ExportDefinitionItem(DataDefinitionVersion.V13);
        }

        public abstract XElement ExportDefinitionItem(XmlVersion dataDefinitionVersion);

        public abstract IEnumerable<XElement> ExportGlobalObjectsFromRecord();

        public abstract void ImportValueItem(XElement item);

        public abstract XElement ExportValueItem(bool useDefaultCaptions);

        public abstract XElement ExportValueItem();

        #endregion XML
    }
}
