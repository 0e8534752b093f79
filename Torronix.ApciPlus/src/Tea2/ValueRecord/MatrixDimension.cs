/*
 * Models one matrix dimension whose elements all follow a single element type that shares this
 * record's DataStorage. Sizes multiply down the tree: TotalSize is Size times the element's
 * TotalSize. The indexer returns a clone of the element type pointed at element i's offset in the
 * same storage. Cloning copies the storage and rebuilds the element type on the copy. XML export
 * and import handle each element as a MatrixDimensionLeaf, so these paths expect leaf elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    [Serializable]
    internal class MatrixDimension : MatrixBase, IMatrixDimensionRecord
    {
        /// <summary>
        /// Template for every element; the indexer hands out clones of it rather than the template
        /// itself.
        /// </summary>
        private MatrixBase elementType;
        private Tea2Parameter parameter;

        public MatrixDimension(int index, int size, string axisParameterCode, MatrixBase elementType, DataStorage storage) : base(index, size, axisParameterCode, storage)
        {
            this.elementType = elementType;
        }

        /// <summary>
        /// Leaves storage null, so SetStorage or CreateStorage must run before values are read.
        /// </summary>
        public MatrixDimension(int index, int size, string axisParameterCode, MatrixBase elementType) : this(index, size, axisParameterCode, elementType, null) { }


        /// <summary>
        /// Definitions are compared first. Two records without values are then equal; records that
        /// both have values compare their storages.
        /// </summary>
        public override bool Equals(IValueRecord other)
        {
            if (DefinitionEquals(other))
            {
                var otherMatrixImplementation = other as MatrixDimension;
                if (this.HasValue != otherMatrixImplementation.HasValue)
                {
                    return false;
                }

                return !this.HasValue || this.storage.Equals(otherMatrixImplementation.storage);
            }
            return false;
        }

        /// <summary>
        /// Copies storage once and builds the whole tree on that copy, so the new dimension and its
        /// elements share storage with each other but not with this record.
        /// </summary>
        public override object Clone()
        {
            var clonedStorage = (DataStorage)this.storage.Clone();
            return this.Clone(clonedStorage);
        }

        public override MatrixBase CloneWithSameStorage()
        {
            throw new NotSupportedException("A matrix dimension cannot be cloned with the same storage.");
        }

        public override MatrixBase Clone(DataStorage storage)
        {
            return new MatrixDimension(index, size, axisParameterCode, elementType.Clone(storage), storage);
        }

        /// <summary>
        /// Passes the storage down so the dimension and its element type always see the same
        /// storage.
        /// </summary>
        public override void SetStorage(DataStorage storage)
        {
            this.storage = storage;
            elementType.SetStorage(storage);
        }

        public override RecordType RecordType { get { return RecordType.MatrixDimension; } }

        public bool IsAxis { get { return false; } }

        /// <summary>
        /// Element types must match, as well as size and axis code.
        /// </summary>
        public override bool DefinitionEquals(IValueRecord other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            var matrixDef = other as IMatrixDimensionRecord;
            return matrixDef != null
                && elementType.DefinitionEquals(matrixDef.ElementType)
                && base.DefinitionEquals(other);
        }

        /// <summary>
        /// For example, 4 elements of 2 bytes each give 8.
        /// </summary>
        public override int DataSize { get { return this.Size * elementType.DataSize; } }

        public IEnumerator<IMatrixRecord> GetEnumerator()
        {
            return new MatrixDimensionRecordEnumerator<IMatrixRecord>(this);
        }

        IEnumerator<IValueRecord> IEnumerable<IValueRecord>.GetEnumerator()
        {
            return new MatrixDimensionRecordEnumerator<IValueRecord>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return this.Equals(obj as IValueRecord);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = base.GetHashCode();
                result = (result * 397) ^ (elementType != null ? elementType.GetHashCode() : 0);
                return result;
            }
        }

        public override bool IsLeaf { get { return false; } }

        public IMatrixRecord ElementType { get { return (IMatrixRecord)elementType; } }

        public override int NumberOfDimensions { get { return 1 + elementType.NumberOfDimensions; } }

        /// <summary>
        /// The element offset is index × element TotalSize; with an element TotalSize of 5, element
        /// 3 starts at 15. The clone reads and writes the shared storage.
        /// </summary>
        public IMatrixRecord this[int index]
        {
            get
            {
                var clone = this.elementType.CloneWithSameStorage();
                clone.SetIndex(index * this.elementType.TotalSize);
                return (IMatrixRecord) clone;
            }
        }

        public IMatrixRecord Element(int index)
        {
            return this[index];
        }

        public override int TotalSize
        {
            // For example, Size 3 with element TotalSize 4 gives 12 storage values.
            get { return this.elementType.TotalSize * this.Size; }
        }

        public Tea2Parameter Parameter
        {
            get { return parameter; }
            set
            {
                if (parameter == null)
                {
                    parameter = value;
                }
            }
        }

        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            throw new NotSupportedException("ExportValueItem with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        /// <summary>
        /// Each enumerated element is cast to MatrixDimensionLeaf, so an element that is not a leaf
        /// throws InvalidCastException.
        /// </summary>
        public XElement ExportValueItem()
        {
            var matrix = new XElement(ParameterValue1_0.Elem.Matrix);
            var dimension = new XElement(ParameterValue1_0.Elem.MatrixDimension);
            foreach (MatrixDimensionLeaf leaf in this)
            {
                dimension.Add(leaf.ExportValueLeafItem());
            }
            matrix.Add(dimension);
            return matrix;
        }

        /// <summary>
        /// Requires exactly one MatrixDimension child holding exactly Size leaf elements. Each leaf
        /// imports into the element at the same position, writing straight into the shared storage.
        /// </summary>
        public void ImportValueItem(XElement item)
        {
            if (item.Name.Equals(ParameterValue1_0.Elem.Matrix))
            {
                var dimension = item.Elements(ParameterValue1_0.Elem.MatrixDimension);
                if (dimension.Count() != 1)
                {
                    throw new InvalidOperationException(string.Format("Wrong number ({0}) of MatrixDimension elements in matrix. There can be only one.", dimension.Count()));
                }

                var leafs = dimension.Single().Elements(ParameterValue1_0.Elem.MatrixLeaf).ToArray();
                if (leafs.Length != this.Size)
                {
                    throw new InvalidOperationException("Number of elements in MatrixDimension are different to number of elements in this record.");
                }

                var i = 0;
                foreach (var leaf in leafs)
                {
                    ((MatrixDimensionLeaf)Element(i++)).ImportValueLeafItem(leaf);
                }
                
            }
            else
            {
                throw new InvalidOperationException(string.Format("Tried to set Matrix from {0}", item.Name.LocalName));
            }
        }

        /// <summary>
        /// XAttribute rejects a null value, so axisParameterCode must be set before this export.
        /// </summary>
        public XElement ExportDefinitionItem()
        {
            return new XElement(DataDef1_0.Elem.Matrix,
                                new XElement(DataDef1_0.Elem.MatrixDimension,
                                             new XAttribute(DataDef1_0.Attr.length, size),
                                             new XAttribute(DataDef1_0.Attr.axisParameterCode, axisParameterCode),
                                             new XElement(DataDef1_0.Elem.DimensionElement, ((MatrixDimensionLeaf)elementType).ExportDefinitionLeafItem())));
        }

        /// <summary>
        /// Delegates to the element type, cast to MatrixDimensionLeaf.
        /// </summary>
        public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return ((MatrixDimensionLeaf)elementType).ExportGlobalObjectsFromRecord();
        }
    }
}
