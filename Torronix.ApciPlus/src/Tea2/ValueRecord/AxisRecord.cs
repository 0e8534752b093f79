/*
 * Models an axis parameter: a fixed number of scalar points that share one ScalarRecord template
 * at index -1 and one DataStorage, plus an AxisType tag. The tag is kept through cloning and
 * written into the definition XML. The indexer gives per-point copies set to a real index over the
 * same storage. Clone rebuilds the template from its default limits, unit, width and decimals over
 * a cloned storage, and XML export hands each point to the scalar's own export.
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
    /// <summary> Describe an axis in the XML file. </summary>
    [Serializable]
    class AxisRecord : ValueRecord, IAxisRecord, IHaveStorage
    {
        protected short size;

        protected readonly ScalarRecord elementType;
        // Storage for the array record
        protected DataStorage storage;

        Tea2Parameter parameter;
        /// <summary>
        /// Axis tag, copied by Clone and exported as the axis attribute; DefinitionEquals does not
        /// compare it.
        /// </summary>
        private AxisType axis;


        /// <summary> Construct an array of values </summary>
        public AxisRecord(double min, double max, short size,
           Unit unit, byte dataSize, byte numberOfDecimals, AxisType type)
           : this(min, max, size,
              unit, dataSize, numberOfDecimals, type, new DataStorage(size))
        {
        }

        /// <summary> Construct a axis of values </summary>
        private AxisRecord(double min, double max, short size,
           Unit unit, byte dataSize, byte numberOfDecimals, AxisType type, DataStorage dataStorage)
        {
            this.size = size;
            storage = dataStorage;
            // The template sits at index -1 over the given storage, so it addresses no single
            // point.
            elementType = new ScalarRecord(min, max, dataSize,
               unit, numberOfDecimals, dataStorage, -1);
            axis = type;
        }

        /// <summary> Construct a axis of values </summary>
        public AxisRecord(ScalarRecord elementType, short size, AxisType type)
        : this(elementType, size, type, new DataStorage(size))
        {
        }

        private AxisRecord(ScalarRecord elementType, short size, AxisType type, DataStorage storage)
        {
            this.size = size;
            this.storage = storage;
            this.elementType = elementType;
            this.axis = type;

            // The caller's ScalarRecord is pointed at this storage and reset to index -1, so it
            // becomes this axis's template rather than being copied.
            this.elementType.storage = this.storage;
            this.elementType.SetIndex(-1);
        }

        #region IValueRecord Members

        public bool Equals(IValueRecord other)
        {
            if (!DefinitionEquals(other))
            {
                return false;
            }

            // The cast cannot fail here because DefinitionEquals already required an AxisRecord;
            // equality then rests on the stored data.
            AxisRecord otherRecord = (AxisRecord)other;

            return storage.Equals(otherRecord.storage);

        }

        public object Clone()
        {

            // The copy is rebuilt from the template's default min, max, unit, width and decimals,
            // then given a cloned storage. The axis tag carries over, but the parameter does not.
            return new AxisRecord(
                elementType.DefaultMinValue,
                elementType.DefaultMaxValue,
                size,
                elementType.DefaultUnit,
                (byte)elementType.DataSize,
                (byte)elementType.DefaultNumberOfDecimals,
                axis,
                (DataStorage)storage.Clone());
        }

        public Tea2Parameter Parameter
        {
            get { return parameter; }
            // Only the first assignment with a value sticks. Unlike in an array, the parameter is
            // not passed on to the template.
            set
            {
                if (parameter == null)
                {
                    parameter = value;
                }
            }
        }

        public RecordType RecordType => RecordType.AxisRecord;
        public bool IsPrimitive => false;
        public bool IsStruct => false;
        public bool IsArray => false;
        public bool IsMatrix => false;
        public bool IsAxis => true;
        public bool IsBitField => false;
        public bool IsBlob => false;
        public bool HasValue
        {
            get
            {
                return storage.HasValue;
            }
        }

        public bool IsValueChanged
        {
            get
            {
                if (!storage.HasValue)
                {
                    throw new InvalidOperationException("This record does not have a value.");
                }
                // Throws when there is no value rather than reporting false; otherwise true if any
                // stored value is flagged as changed.
                return storage.IsAnyValueChanged();
            }
        }

        public void ResetValueChanged() => storage.ResetAllChanged(false);

        public void SetValueChanged() => storage.ResetAllChanged(true);

        /// <summary>
        /// The axis tag is not part of this comparison, so two axes with different AxisType but the
        /// same size and element definition compare equal.
        /// </summary>
        public bool DefinitionEquals(IValueRecord other)
        {
            AxisRecord otherTyped = other as AxisRecord;

            return otherTyped != null && size == otherTyped.size && elementType.DefinitionEquals(otherTyped.elementType);

        }

        /// <summary>
        /// Total byte width, e.g. 5 points of 4 bytes give 20.
        /// </summary>
        public int DataSize => size * elementType.DataSize;

        #endregion

        #region IArrayRecord Members
        public IEnumerator<IScalarRecord> GetEnumerator()
        {
            return new IndexedRecordEnumerator<IScalarRecord>(() => Size, i => this[i]);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IScalarRecord ElementType => elementType;

        public int Size => size;

        public IScalarRecord this[int index]
        {
            get
            {
                // Valid indexes run 0..size-1, and each read returns a new template copy set to
                // that index.
                if ((index < 0) || (index >= size))
                {
                    throw new IndexOutOfRangeException("Index out of range for axis!");
                }

                ScalarRecord clone = elementType.CloneWithSameStorage();
                clone.SetIndex(index);
                return clone;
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
                if (!HasValue)
                {
                    throw new InvalidOperationException("ArrayRecord must have value to be read as PrimitiveArray.");
                }

                // Values are converted through AutoConverter into the template's default unit when
                // the element type is a ScalarRecord; otherwise raw values are returned.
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

        public AxisType Axis => axis;

        #endregion

        public void SetValue(double[] values)
        {
            storage.CreateInitialStorage(values);
        }

        public double[] DataArray => storage.ValueArray;

        #region IXmlImportExport Members

        public XElement ExportValueItem(bool useDefaultCaptions)
        {
            throw new NotSupportedException("ExportValueItem with Default Captions is not supported by TEA2, use the ExportValueItem() instead.");
        }

        public XElement ExportValueItem()
        {
            XElement xArray = new XElement(ParameterValue1_0.Elem.Axis);
            // Enumerates the points in order and casts each to ScalarRecord so the scalar writes
            // its own value element, which is then wrapped in an AxisElement.
            foreach (ScalarRecord sr in this)
            {
                xArray.Add(new XElement(ParameterValue1_0.Elem.AxisElement,
                    sr.ExportValueItem()));
            }
            return xArray;
        }

        public void ImportValueItem(XElement item)
        {
            if (!item.Name.Equals(ParameterValue1_0.Elem.Axis))
            {
                throw new InvalidOperationException(
                   string.Format("Tried to set Array from {0}", item.Name.LocalName));
            }

            IEnumerable<XElement> elements = item.Elements(ParameterValue1_0.Elem.AxisElement);

            // The count must match size exactly. Each AxisElement must have exactly one child, or
            // Single throws, and that child is imported into the point at the same index.
            if (elements.Count() != size)
            {
                throw new InvalidOperationException("Number of elements in arrays are different");
            }
            int index = 0;
            foreach (XElement xElemValueItem in elements)
            {
                ((IImportExportParameterValueRecord)this[index++]).ImportValueItem(xElemValueItem.Elements().Single());
            }
        }

        public XElement ExportDefinitionItem()
        {

            // The axis attribute holds the enum name from ToString, and the template is exported
            // once inside a single AxisElement.
            XElement xAxis = new XElement(DataDef1_0.Elem.Axis,
                        new XAttribute(DataDef1_0.Attr.length, size),
                        new XAttribute(DataDef1_0.Attr.axis, axis.ToString()));

            xAxis.Add(new XElement(DataDef1_0.Elem.AxisElement, elementType.ExportDefinitionItem()));
            return xAxis;
        }
        #endregion

        #region IGlobalObjectCollector Members

        public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
        {
            return elementType.ExportGlobalObjectsFromRecord();
        }

        #endregion

    }
}
