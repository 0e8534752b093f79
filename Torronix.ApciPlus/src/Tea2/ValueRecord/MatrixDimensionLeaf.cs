/*
 * Represents a one-dimensional table of scalar values held in a shared DataStorage, using size
 * consecutive slots from index onward. Each element is made on demand: the elementType scalar is
 * copied with the same storage and pointed at index plus the element position, so reading or
 * writing an element goes straight to that storage. Cloning either copies the storage and
 * re-points a cloned element type at the copy, or keeps the storage shared. XML export wraps one
 * MatrixLeaf inside a Matrix element, with one MatrixElement per slot, and import expects that
 * same shape and element count.
 */
namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Torronix.ApciPlus.Architecture.ValueRecord;
    using Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition;

    [Serializable]
    internal class MatrixDimensionLeaf : 
        MatrixBase, 
        IMatrixDimensionLeafRecord
    {
        /// <summary>
        /// Template scalar for every slot, carrying limits, unit and decimals. It must use the same
        /// storage as this leaf, and SetStorage and Clone(DataStorage) keep the two in step.
        /// </summary>
        private ScalarRecord elementType;
        /// <summary>
        /// Owning parameter, assigned once through the Parameter setter.
        /// </summary>
        private Tea2.Tea2Parameter parameter;
        
        /// <summary>
        /// This constructor does not re-point elementType at storage; Clone(DataStorage) does that
        /// before calling it.
        /// </summary>
        public MatrixDimensionLeaf(int index, int size, string axisParameterCode, ScalarRecord elementType, DataStorage storage) : base(index, size, axisParameterCode, storage)
        {
            this.elementType = elementType;
        }
        
        /// <summary>
        /// Leaves storage null, so a storage has to be supplied afterwards, as CloneWithSameStorage
        /// does with its object initializer, or through SetStorage.
        /// </summary>
        public MatrixDimensionLeaf(int index, int size, string axisParameterCode, ScalarRecord elementType) : this(index, size, axisParameterCode, elementType, null)
        {
        }
        
        #region Implementation of IValueRecord

        public override bool Equals(IValueRecord other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Values are compared only after the definitions match (element type plus MatrixBase
            // definition); storage equality then decides.
            if (this.DefinitionEquals(other))
            {
                var otherMatrixDimensionLeaf = other as MatrixDimensionLeaf;
                return storage.Equals(otherMatrixDimensionLeaf.storage);
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A non-record object becomes null through the as-cast and so compares unequal.
            return this.Equals(obj as IValueRecord);
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the element type's hash; ScalarRecord hashes by data
            // size only, so leaves with equal definitions hash alike.
            return base.GetHashCode() * 397 ^ (this.elementType != null ? this.elementType.GetHashCode() : 0);
        }

        /// <summary>
        /// Deep copy: the storage is cloned first, then Clone(DataStorage) binds a cloned element
        /// type to that copy, so edits to the clone never reach this leaf's values.
        /// </summary>
        public override object Clone()
        {
            var cloneStorage = (DataStorage)storage.Clone();
            return Clone(cloneStorage);
        }

        /// <summary>
        /// Shares storage with this leaf; the element type is copied with the same storage, so both
        /// objects read and write the same values.
        /// </summary>
        public override MatrixBase CloneWithSameStorage()
        {
            return new MatrixDimensionLeaf(index, size, axisParameterCode, elementType.CloneWithSameStorage())
            {
                storage = storage
            };
        }

        public override MatrixBase Clone(DataStorage cloneStorage)
        {
            // The cloned element type gets the new storage directly, because elements built by the
            // indexer read elementType's storage, not this leaf's.
            var cloneElementType = (ScalarRecord)elementType.Clone();
            cloneElementType.storage = cloneStorage;

            return new MatrixDimensionLeaf(index, size, axisParameterCode, cloneElementType, cloneStorage);
        }

        /// <summary>
        /// Both fields must change together, since elements come from elementType and read its
        /// storage.
        /// </summary>
        public override void SetStorage(DataStorage storage)
        {
            this.storage = storage;
            this.elementType.storage = storage;
        }

        public override RecordType RecordType
        {
            get { return RecordType.MatrixDimensionLeaf; }
        }

        public bool IsAxis
        {
            get { return false; }
        }

        public override bool DefinitionEquals(IValueRecord other)
        {
            return other is IMatrixDimensionLeafRecord otherMatrixDimensionLeaf &&
                ElementType.DefinitionEquals(otherMatrixDimensionLeaf.ElementType) &&
                base.DefinitionEquals(otherMatrixDimensionLeaf);
        }

        public override int DataSize
        {
            // Bytes for the whole table, e.g. 10 slots of a 2-byte scalar give 20.
            get { return this.size * this.elementType.DataSize; }
        }
        
        public override int NumberOfDimensions
        {
            get { return 1; }
        }

        public override bool IsLeaf
        {
            get { return true; }
        }

        #endregion
        
        #region Implementation of IEnumerable<IValueRecord>

        IEnumerator<IValueRecord> IEnumerable<IValueRecord>.GetEnumerator()
        {
            return new MatrixDimensionLeafRecordEnumerator<IValueRecord>(this);
        }

        #endregion

        #region Implementation of IEnumerable

        /// <summary>
        /// Both typed enumerators walk the same elements; this one yields them as IScalarRecord.
        /// </summary>
        public IEnumerator<IScalarRecord> GetEnumerator()
        {
            return new MatrixDimensionLeafRecordEnumerator<IScalarRecord>(this);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Implementation of IMatrixDimensionLeafRecord

        public IScalarRecord ElementType
        {
            get { return this.elementType; }
        }

        public IScalarRecord this[int index]
        {
            get
            {
                // Each call builds a new scalar sharing storage and pointing at slot this.index +
                // index; e.g. a leaf at index 4 returns storage slot 6 for element 2. Callers keep
                // index within 0 to size-1.
                var cloneElementType = this.elementType.CloneWithSameStorage();
                cloneElementType.SetIndex(this.index + index);
                return cloneElementType;
            }
        }

        public IScalarRecord Element(int index)
        {
            return this[index];
        }

        public PrimitiveArray AsPrimitiveArray
        {
            get
            {
                // Throws before any read when the storage holds no values yet.
                if (!this.HasValue)
                {
                    throw new InvalidOperationException("Must have value to get primitive array.");
                }
                
                var doubles = this.storage.GetArray(index, size);

                // Reads size raw values from index and converts each into the element type's
                // default unit through AutoConverter; if the element type is not a ScalarRecord
                // the raw values are returned as they are.
                if (this.ElementType is ScalarRecord scalarElementType)
                {
                    return doubles.Select(v => AutoConverter.Convert(v, scalarElementType.DefaultUnit)).ToArray();
                }

                return doubles;
            }
        }

        public override int TotalSize
        {
            get
            {
                // A leaf has no nested dimensions, so its total slot count is just size.
                return this.size;
            }
        }

        /// <summary>
        /// Parameter shall be set by owner (Tea2Parameter)
        /// when matrix is created and how the record is used(static property, dynamic, etc..).
        /// </summary>
        public Tea2.Tea2Parameter Parameter
        {
            set
            {
                // Only the first assignment sticks; later sets are ignored.
                if (this.parameter == null)
                {
                    this.parameter = value;
                }
            }
            get
            {
                return this.parameter;
            }
        }

        #endregion

        #region Implementation of IImportExportValueRecord

        internal XElement ExportValueLeafItem()
        {
            var axisElement = new XElement(XmlDefinition.ParameterValue1_0.Elem.MatrixLeaf);

            // Elements are exported in slot order, each through its scalar ExportValueItem and
            // wrapped in a MatrixElement.
            foreach (var element in this)
            {
                axisElement.Add(new XElement(
                        XmlDefinition.ParameterValue1_0.Elem.MatrixElement,
                        ((IImportExportParameterValueRecord)element).ExportValueItem()));
            }

            return axisElement;
        }

        
        /// <inheritdoc />
        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            // Default captions are refused; callers use the parameterless overload.
            throw new NotSupportedException(
                $"{nameof(ExportValueItem)} with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        /// <inheritdoc />
        public XElement ExportValueItem()
        {
            var leafEl = this.ExportValueLeafItem();
            return new XElement(XmlDefinition.ParameterValue1_0.Elem.Matrix,
                leafEl);
        }

        /// <inheritdoc />
        public void ImportValueItem(XElement item)
        {
            XElement a;
            // Only a Matrix element holding exactly one MatrixLeaf is accepted; any other root
            // name or leaf count throws before anything is written.
            if (item.Name.Equals(XmlDefinition.ParameterValue1_0.Elem.Matrix))
            {
                var leafElements = item.Elements(XmlDefinition.ParameterValue1_0.Elem.MatrixLeaf);
                if (leafElements.Count() != 1)
                {
                    throw new InvalidOperationException(string.Format("Wrong number ({0}) of MatrixLeaf elements in matrix. There can be only one.", leafElements.Count()));
                }

                a = leafElements.Single();
            }
            else
            {
                throw new InvalidOperationException(string.Format("Tried to set MatrixLeaf from {0}", item.Name.LocalName));
            }

            this.ImportValueLeafItem(a);
        }

        internal void ImportValueLeafItem(XElement leafElement)
        {
            var elements = leafElement.Elements(XmlDefinition.ParameterValue1_0.Elem.MatrixElement);

            // The count must equal size exactly, and the check runs before any write, so a
            // mismatch leaves stored values untouched.
            if (elements.Count() != this.size)
            {
                throw new InvalidOperationException("Number of elements in MatrixLeaf are different to number of elements in this record.");
            }

            int i = 0;
            // Each MatrixElement must hold exactly one child, which the scalar at the same
            // position imports; Single throws otherwise, and the elements before it have then
            // already been written.
            foreach (var xmlElement in elements)
            {
                ((IImportExportParameterValueRecord)this[i++])
                    .ImportValueItem(xmlElement.Elements().Single());
            }
        }

        /// <inheritdoc />
        public XElement ExportDefinitionItem()
        {
            return new XElement(
                XmlDefinition.DataDef1_0.Elem.Matrix, this.ExportDefinitionLeafItem());
        }

        internal XElement ExportDefinitionLeafItem()
        {
            // The definition records length, axis code and the element type's scalar definition
            // once, not per slot.
            return new XElement(XmlDefinition.DataDef1_0.Elem.MatrixLeaf,
                new XAttribute(XmlDefinition.DataDef1_0.Attr.length, this.size),
                new XAttribute(XmlDefinition.DataDef1_0.Attr.axisParameterCode, this.axisParameterCode),
                new XElement(XmlDefinition.DataDef1_0.Elem.LeafElement, ((IImportExportParameterValueRecord)this.elementType).ExportDefinitionItem()));
        }

        #endregion
        public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            // Global objects come only from the element type, which emits its unit and physical
            // dimension.
            return elementType.ExportGlobalObjectsFromRecord();
        }
    }
}
