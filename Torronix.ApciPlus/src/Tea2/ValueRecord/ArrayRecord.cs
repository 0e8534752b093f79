/*
 * Models a fixed-length array parameter whose elements all share one ScalarRecord template and one
 * DataStorage. The template sits at index -1, and the indexer hands out copies of it that point at
 * the same storage with a real index, so element reads and writes go to the shared storage. Clone
 * duplicates both the template and the storage and wires them to each other. Values move as raw
 * doubles through SetValue and DataArray, or as XML through the export and import methods, which
 * walk the elements in index order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2.ValueRecord.XmlDefinition;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    /// <summary> Describe an array in the XML file. </summary>
    [Serializable]
    sealed class ArrayRecord : ValueRecord, IArrayRecord, IHaveStorage
    {
        /// <summary>
        /// Element count; the storage is created with this length, and imported XML must match it.
        /// </summary>
        short size;

        readonly ScalarRecord elementType;
        // Storage for the array record
        DataStorage storage;
        Tea2Parameter parameter;

        /// <summary> Construct an array. </summary>
        public ArrayRecord(double min, double max, short size,
           Unit unit, byte dataSize, byte numerOfDecimals)
           : this(min, max, size,
              unit, dataSize, numerOfDecimals, new DataStorage(size))
        {
        }


        /// <summary> Construct an array of values with storage</summary>
        public ArrayRecord(double min, double max, short size,
           Unit unit, byte dataSize, byte numerOfDecimals, DataStorage storage)
        {
            // Element widths other than 1, 2 or 4 bytes are refused before any state is set.
            if ((dataSize != 1) && (dataSize != 2) && (dataSize != 4))
            {
                throw new InvalidOperationException("Illegal data size supplied from database");
            }
            this.size = size;
            this.storage = storage;
            // Index -1 lies outside 0..size-1, so the template itself never addresses an element;
            // only the indexer copies do.
            elementType = new ScalarRecord(min, max, dataSize,
               unit, numerOfDecimals, this.storage, -1);
        }

        /// <summary> Construct an array from the element type </summary>
        public ArrayRecord(ScalarRecord elementType, short size)
        : this(elementType, size, new DataStorage(size))
        {
        }

        private ArrayRecord(ScalarRecord elementType, short size, DataStorage dataStorage)
        {
            this.size = size;
            this.elementType = elementType;
            this.storage = dataStorage;
            // The supplied element is changed, not copied: it is pointed at this array's storage
            // so the template and every indexer copy read the same buffer.
            elementType.storage = storage;

            elementType.SetIndex(-1);
        }

        #region IValueRecord Members
        /// <summary>
        /// Interface comparison: both the definition and the stored data must match, and any other
        /// record type gives false.
        /// </summary>
        bool IEquatable<IValueRecord>.Equals(IValueRecord other)
        {
            ArrayRecord my = other as ArrayRecord;

            if (my == null)
               return false;

            return DefinitionEquals(my) && storage.Equals(my.storage);
        }

        /// <summary>
        /// Compares element by element through the indexer, e.g. two 3-element arrays are equal
        /// only if elements 0, 1 and 2 each compare equal. DefinitionEquals runs first, so the cast
        /// below is reached only for an ArrayRecord of the same size.
        /// </summary>
        public bool Equals(IValueRecord other)
        {
            if (!DefinitionEquals(other))
            {
                return false;
            }

            IArrayRecord my = other as IArrayRecord;

            for (int i = 0; i < Size; i++)
            {
                if (!this[i].Equals(my[i]))
                {
                    return false;
                }
            }

            return true;

        }

        public object Clone()
        {

            ScalarRecord elementTypeClone = elementType.Clone() as ScalarRecord;

            // The storage is cloned on its own, and the cloned template is pointed at it, so the
            // copy's template reads from the new storage rather than from this one.
            DataStorage newStorage = (DataStorage)storage.Clone();
            elementTypeClone.storage = newStorage;
            elementTypeClone.SetIndex(-1);
            return new ArrayRecord(
                elementTypeClone,
                size,
                newStorage);
        }

        public Tea2Parameter Parameter
        {
            get { return parameter; }
            // Only the first assignment that leaves a non-null value sticks, and later sets are
            // ignored. The value is also handed to the template.
            set
            {
                if (parameter == null)
                {
                    parameter = value;
                    elementType.Parameter = parameter;
                }
            }
        }

        public RecordType RecordType => RecordType.ArrayRecord;
        public bool IsPrimitive => false;
        public bool IsStruct => false;
        public bool IsArray => true;
        public bool IsMatrix => false;
        public bool IsAxis => false;
        public bool IsBitField => false;
        public bool IsBlob => false;
        public bool HasValue => storage.HasValue;

        public bool IsValueChanged
        {
            get
            {
                if (!storage.HasValue)
                {
                    throw new InvalidOperationException("The value record does not have a value.");
                }
                // Throws when there is no value yet, rather than reporting false.
                return storage.IsAnyValueChanged();
            }
        }
        /// <summary>
        /// Both methods set the changed flag on every stored value at once: false clears all flags
        /// and true marks all of them.
        /// </summary>
        public void ResetValueChanged() => storage.ResetAllChanged(false);

        public void SetValueChanged() => storage.ResetAllChanged(true);
        public bool DefinitionEquals(IValueRecord other)
        {
            if (other is ArrayRecord)
            {
                ArrayRecord otherArray = other as ArrayRecord;
                return size == otherArray.size && elementType.DefinitionEquals(otherArray.elementType);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Total byte width, e.g. 2-byte elements in a 10-element array give 20.
        /// </summary>
        public int DataSize => elementType.DataSize * size;

        /// <summary>
        /// Updates the count and the storage length together so the indexer bound and the stored
        /// values stay in step; the byte parameter caps the new size at 255.
        /// </summary>
        internal void Resize(byte newSize)
        {
            size = newSize;
            storage.ResizeStorage(newSize);
        }

        #endregion

        #region IArrayRecord Members

        public IEnumerator<IValueRecord> GetEnumerator()
        {
            return new IndexedRecordEnumerator<IValueRecord>(() => Size, i => this[i]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IValueRecord ElementType => elementType;

        public int Size => size;

        public IValueRecord this[int index]
        {
            get
            {
                // Valid indexes run 0..size-1, and each read returns a new copy of the template
                // set to that index.
                if ((index < 0) || (index >= size))
                {
                    throw new IndexOutOfRangeException("Index out of range for array!");
                }

                ScalarRecord clone = elementType.CloneWithSameStorage();
                clone.SetIndex(index);
                return clone;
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
                if (!HasValue)
                {
                    throw new InvalidOperationException("ArrayRecord must have value to be read as PrimitiveArray.");
                }

                // Stored values are mapped through AutoConverter into the template's default unit;
                // raw values are returned only when the element type is not a ScalarRecord.
                var values = storage.ValueArray;
                var scalarElementType = ElementType as ScalarRecord;
                if (scalarElementType != null)
                {
                    //Covnvert the values to the element type's unit
                    return values.Select(v => AutoConverter.Convert(v, scalarElementType.DefaultUnit)).ToArray();
                }
                return values;
            }
        }

        public string AxisParameterCode => null;

        #endregion

        #region IBinaryImportExport Members

        public void SetValue(double[] values)
        {
            storage.CreateInitialStorage(values);
        }

        public double[] DataArray => storage.ValueArray;

        #endregion

        #region IXmlImportExport Members

        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            throw new NotSupportedException("ExportValueItem with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        public XElement ExportValueItem()
        {
            // Each stored value becomes an ArrayElement that wraps a Scalar and a Value element
            // carrying the template's unit caption, unit id and physical dimension id. A 3-element
            // array gives three ArrayElement children in index order.
            XElement xArray = new XElement(ParameterValue1_0.Elem.Array);
            double[] arrayData = DataArray;

            foreach (var value in arrayData)
            {
                xArray.Add(new XElement(ParameterValue1_0.Elem.ArrayElement,
                            new XElement(ParameterValue1_0.Elem.Scalar,
                                        new XElement(ParameterValue1_0.Elem.Value,
                                                new XAttribute(ParameterValue1_0.Attr.unit, elementType.DefaultUnit.Caption),
                                                new XAttribute(ParameterValue1_0.Attr.unitGlobalDataRef, elementType.DefaultUnit.Id),
                                                new XAttribute(ParameterValue1_0.Attr.physicalDimensionDataRef, elementType.DefaultUnit.PhysicalDimension.Id),
                                                value))));
            }
            return xArray;
        }

        public void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(ParameterValue1_0.Elem.Array))
            {
                throw new InvalidOperationException(
                   string.Format("Tried to set Array from {0}", item.Name.LocalName));
            }

            IEnumerable<XElement> arrayElements = item.Elements(ParameterValue1_0.Elem.ArrayElement);
            // The count must equal size exactly, so import never resizes. Each ArrayElement must
            // hold exactly one child, or Single throws, and that child is imported into the
            // element at the same position.
            if (arrayElements.Count() != size)
            {
                throw new InvalidOperationException("Number of elements in arrays are different");
            }
            int index = 0;
            foreach (XElement xElemValueItem in arrayElements)
            {
                ((IImportExportParameterValueRecord)this[index++]).ImportValueItem(xElemValueItem.Elements().Single());
            }
        }

        public XElement ExportDefinitionItem()
        {
            // The length is written once and the template's definition once, not one entry per
            // element.
            XElement xArray = new XElement(DataDef1_0.Elem.Array,
                new XAttribute(DataDef1_0.Attr.length, size));
            xArray.Add(new XElement(DataDef1_0.Elem.ArrayElement,
                elementType.ExportDefinitionItem()));
            return xArray;
        }

        #endregion

        #region IGlobalObjectCollector Members

        public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            // Global objects come only from the template, since every element shares its
            // definition.
            return elementType.ExportGlobalObjectsFromRecord();
        }

        #endregion

    }
}
