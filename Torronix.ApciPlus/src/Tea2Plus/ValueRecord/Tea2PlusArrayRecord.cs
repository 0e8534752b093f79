/*
 * Describes a fixed-length array of one element type in a value record tree, with access to its
 * elements, values, change flags, storage size and XML form. Elements are not stored as records:
 * each indexer access clones the element type as a view over the same storage, tagged with this
 * array and the index. When this record is itself such a view (clonedRecord set), value and change
 * queries find the containing array and offset and go to the shared storage. DefinitionEquals
 * compares layout only, while Equals also compares every element's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Tools;
using RecordType = Torronix.ApciPlus.Architecture.ValueRecord.RecordType;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    [Serializable]
    internal sealed partial class Tea2PlusArrayRecord : Tea2PlusValueRecord, IArrayRecord, IValueRecordSizeFromLayout
    {
        private Tea2PlusValueRecord elementType;

        public Tea2PlusArrayRecord()
            : base()
        {
        }

        public Tea2PlusArrayRecord(Tea2PlusValueRecord parent)
            : base(parent)
        {
        }

        public override Tea2PlusParameter Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                // Parameter can be set only once; the first value is also passed to the element
                // type, and later assignments are ignored.
                if (Parameter == null)
                {
                    parameter = value;
                    elementType.Parameter = value;
                }
            }
        }

        public override RecordType RecordType
        {
            get { return RecordType.Array; }
        }

        public override bool IsArray
        {
            get { return true; }
        }

        internal override int NaturalPackingSize
        {
            get
            {
                return this.elementType.NaturalPackingSize;
            }
        }

        /// <summary>
        /// The definition check runs first and guarantees the other is an array of the same Size
        /// before the elements are compared one by one through the indexers.
        /// </summary>
        public override bool Equals(IValueRecord other)
        {
            if (!DefinitionEquals(other))
            {
                return false;
            }

            var otherArray = other as IArrayRecord;

            for (int i = 0; i < Size; ++i)
            {
                if (!this[i].Equals(otherArray[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            if (!other.IsArray)
            {
                return false;
            }

            var otherArray = (IArrayRecord)other;

            // Both element types must be null, or both present with equal definitions, and the
            // axis parameter codes must match.
            if (ElementType == null && otherArray.ElementType != null ||
                ElementType != null && otherArray.ElementType == null ||
                ElementType != null && !ElementType.DefinitionEquals(otherArray.ElementType) ||
                AxisParameterCode != otherArray.AxisParameterCode)
            {
                return false;
            }

            return Size == otherArray.Size;
        }

        /// <summary>
        /// Combines the element type hash with Size; leaving out the axis parameter code still
        /// keeps equal records on equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 0;

            unchecked
            {
                hash = (elementType == null ? 0 : elementType.GetHashCode()) ^ Size;
            }

            return hash;
        }
        protected override int CalculateRecordOffset()
        {
            // The array's offset is taken from its first element when that element exposes one;
            // reading this[0] needs a Size of at least one.
            var firstElement = this[0] as IValueRecordStorageOffset;
            if (firstElement != null)
            {
                return firstElement.RecordOffset;
            }
            else
            {
                return base.CalculateRecordOffset();
            }
        }

        internal override Tea2PlusValueRecord Clone(Tea2PlusValueRecord rootRecord)
        {
            Tea2PlusArrayRecord record = new Tea2PlusArrayRecord()
            {
                built = built,
                Size = Size,
                elementType = elementType,
                clonedRecord = null,
                AxisParameterCode = AxisParameterCode,
            };
            record.CloneStorage(this, rootRecord);
            // The element type is cloned with the outer root, or with this new array when no root
            // is given, so nested clones all refer to the outermost clone.
            record.elementType = (elementType == null) ? null : elementType.Clone(rootRecord ?? record);

            return record;
        }

        /// <summary>
        /// The copy shares this record's storage and points clonedRecord at the original record,
        /// keeping the first original when this is already a view; the element type is copied the
        /// same way.
        /// </summary>
        internal override object CloneWithSameStorage()
        {
            return new Tea2PlusArrayRecord
            {
                storage = this.storage,
                built = this.built,
                clonedRecord = clonedRecord ?? this,
                elementType = (Tea2PlusValueRecord)elementType.CloneWithSameStorage(),
                Size = this.Size,
                parameter = this.parameter,
                AxisParameterCode = AxisParameterCode,
            };
        }

        public override void BuildParameterDefinition()
        {
            if (ElementType == null)
            {
                throw new InvalidOperationException("Element type not set for array!");
            }
            base.BuildParameterDefinition();
        }

        public override bool IsValueChanged
        {
            get
            {
                if (this.clonedRecord != null)
                {
                    Tea2PlusArrayRecord arrayRecord = null;
                    // For a view, GetArrayAndOffset finds the containing array and the offset, and
                    // the storage answers for that slot.
                    int offset = GetArrayAndOffset(ref arrayRecord);
                    return storage.IsRecordInArrayChanged(arrayRecord, clonedRecord, offset);
                }
                else
                {
                    return base.IsValueChanged;
                }
            }
        }

        public override void ResetValueChanged()
        {
            if (this.clonedRecord != null)
            {
                Tea2PlusArrayRecord arrayRecord = null;
                int offset = GetArrayAndOffset(ref arrayRecord);
                storage.ResetRecordInArrayChanged(arrayRecord, clonedRecord, offset, false);
            }
            else
            {
                base.ResetValueChanged();
            }
        }

        public override void SetValueChanged()
        {
            if (this.clonedRecord != null)
            {
                Tea2PlusArrayRecord arrayRecord = null;
                int offset = GetArrayAndOffset(ref arrayRecord);
                // This is the same storage call as ResetValueChanged, but with the flag true, so
                // it marks the slot changed instead of clearing it.
                storage.ResetRecordInArrayChanged(arrayRecord, clonedRecord, offset, true);
            }
            else
            {
                base.SetValueChanged();
            }
        }

        public override int DataSize
        {
            get
            {
                // For example, 4 elements of 2 bytes give 8; a nested array element multiplies
                // again.
                return this.Size * elementType.DataSize;
            }
        }

        public IValueRecord ElementType
        {
            get
            {
                return elementType;
            }
        }

        public void SetElementType(Tea2PlusValueRecord valueRecord)
        {
            elementType = valueRecord;
        }

        public int Size { get; set; }

        public IValueRecord this[int index]
        {
            get
            {
                if (index < 0 || index >= Size)
                {
                    throw new IndexOutOfRangeException("Index out of range for array!");
                }

                // Each access builds a new view object, so two reads of the same index give
                // distinct objects over the same storage slot.
                var theCloneRecord = (Tea2PlusValueRecord)elementType.CloneWithSameStorage();
                theCloneRecord.SetAsArrayElement(this, index);

                return theCloneRecord;
            }
        }

        public IValueRecord Element(int index)
        {
            return this[index];
        }

        public PrimitiveArray AsPrimitiveArray
        {
            get
            {
                // Only primitive element types can be read as a PrimitiveArray; a view reads its
                // slot inside the containing array, and a root array reads directly.
                if (!elementType.IsPrimitive)
                {
                    throw new InvalidOperationException("Array is not of type IPrimitiveValue!");
                }
                if (this.clonedRecord != null)
                {
                    Tea2PlusArrayRecord arrayRecord = null;
                    int offset = GetArrayAndOffset(ref arrayRecord);
                    return storage.GetArrayInArray(arrayRecord, clonedRecord, offset);
                }
                else
                {
                    return storage.GetArray(this);
                }
            }
        }

        public string AxisParameterCode { get; set; }

        public int StorageSize
        {
            get
            {
                ApiAuthorizer.Authorize(MethodAuthorization.IValueRecordSizeFromLayout);
                // Valid only on the root record of the storage, which is checked after the
                // authorization call.
                if (!IsRootRecord) { throw new InvalidOperationException("Storage size can only be calculated on root records."); }
                return this.StorageDataSize;
            }
        }

        public int CalculateStorageSize(DataLayout dataLayout)
        {
            ApiAuthorizer.Authorize(MethodAuthorization.IValueRecordSizeFromLayout);
            return this.CalculateSizeFromLayout(dataLayout);
        }

        public bool IsRootRecord
        {
            get
            {
                ApiAuthorizer.Authorize(MethodAuthorization.IValueRecordSizeFromLayout);
                return this.storage.RootRecord == this;
            }
        }

        private int CalculateSizeFromLayout(DataLayout dataLayout)
        {
            if (!IsRootRecord) { throw new InvalidOperationException("Storage size can only be calculated on root records."); }

            // The new layout is applied to a clone, so this record keeps its current layout while
            // the size under the other layout is measured.
            Tea2PlusArrayRecord testRecord = (Tea2PlusArrayRecord)this.Clone();
            testRecord.ChangeDataLayout(dataLayout);
            return testRecord.StorageDataSize;
        }

        #region IEnumerable<IValueRecord> Members

        public IEnumerator<IValueRecord> GetEnumerator()
        {
            return new Tea2.ValueRecord.IndexedRecordEnumerator<IValueRecord>(() => Size, i => this[i]);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new Tea2.ValueRecord.IndexedRecordEnumerator<IValueRecord>(() => Size, i => this[i]);
        }

        #endregion

        public override XElement ExportDefinitionItem(XmlDefinition.XmlVersion dataDefinitionVersion)
        {
            var ns = new NamespaceAppender(dataDefinitionVersion.Namespace);
            // Version 1.2 output and arrays without an axis parameter code omit the axisParameter
            // attribute; otherwise length and axisParameter are both written around the
            // ArrayElement holding the element definition.
            if (dataDefinitionVersion.Equals(DataDefinitionVersion.V12) ||
                string.IsNullOrEmpty(AxisParameterCode))
            {
                return new XElement(ns.Get("Array"),
                        new XAttribute(DataDef1_2.Attr.length, Size),
                        new XElement(ns.Get("ArrayElement"), ((Tea2PlusValueRecord)ElementType).ExportDefinitionItem(dataDefinitionVersion)));
            }
            else
            {
                return new XElement(ns.Get("Array"),
                        new XAttribute(DataDef1_2.Attr.length, Size),
                        new XAttribute(DataDef1_2.Attr.axisParameter, AxisParameterCode),
                        new XElement(ns.Get("ArrayElement"), ((Tea2PlusValueRecord)ElementType).ExportDefinitionItem(dataDefinitionVersion)));
            }
        }

        public override IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return this.elementType.ExportGlobalObjectsFromRecord();
        }

        public override void ImportValueItem(XElement item)
        {
            // The XML must be an Array element with one child per array element. Each child must
            // hold exactly one item, since Single throws otherwise, and values are imported in
            // index order.
            if (!item.Name.Equals(XmlDefinition.Value.Elem.Array))
            {
                throw new InvalidOperationException(string.Format("Trying to set Array from {0}", item.Name.LocalName));
            }
            if (this.Count() != item.Elements().Count())
            {
                throw new InvalidOperationException("Number of elements in arrays are different");
            }
            int index = 0;
            foreach (var element in item.Elements())
            {
                ((IImportExportParameterValueRecord)this[index++]).ImportValueItem(element.Elements().Single());
            }
        }

        public override XElement ExportValueItem(bool useDefaultCaptions)
        {
            var aRecord = new XElement(XmlDefinition.Value.Elem.Array);
            foreach (var item_value_record in this)
            {
                // Each element's exported value is wrapped in its own Element element, the shape
                // that ImportValueItem reads back.
                aRecord.Add(new XElement(XmlDefinition.Value.Elem.Element, ((IImportExportParameterValueRecord)item_value_record).ExportValueItem(useDefaultCaptions)));
            }
            return aRecord;
        }

        public override XElement ExportValueItem()
        {
            return ExportValueItem(false);
        }
    }
}
