/*
 * The bytes behind one tree of value records. The root record owns it; every record of the tree,
 * and every view of an array element, reads and writes its own range of it. The layout (byte
 * order and alignments) decides where each record lies: the ranges are worked out once per layout
 * by laying out the root record. A changed flag is kept per byte, so a record is changed when any
 * of its bytes was written since the last reset.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    [Serializable]
    internal sealed class Tea2PlusStorage
    {
        private byte[] data;
        private bool[] changed;
        private bool laidOut;

        public Tea2PlusStorage(Tea2PlusValueRecord rootRecord, DataLayout layout)
        {
            RootRecord = rootRecord;
            Layout = layout;
        }

        /// <summary>
        /// A storage for rootRecord holding a copy of the bytes and changed flags of the given
        /// range of another storage.
        /// </summary>
        public Tea2PlusStorage(Tea2PlusValueRecord rootRecord, Tea2PlusStorage source, int offset, int size)
            : this(rootRecord, source.Layout)
        {
            source.EnsureLayout();
            data = new byte[size];
            changed = new bool[size];
            Array.Copy(source.data, offset, data, 0, Math.Min(size, source.data.Length - offset));
            Array.Copy(source.changed, offset, changed, 0, Math.Min(size, source.changed.Length - offset));
            HasValue = source.HasValue;
        }

        public Tea2PlusValueRecord RootRecord { get; private set; }

        public DataLayout Layout { get; private set; }

        /// <summary>
        /// True once data was set, read from an ECU or imported.
        /// </summary>
        public bool HasValue { get; set; }

        public int Size
        {
            get
            {
                EnsureLayout();
                return data.Length;
            }
        }

        /// <summary>
        /// Lays the root record out when this has not been done for the current layout, and sizes
        /// the bytes to fit it.
        /// </summary>
        public void EnsureLayout()
        {
            if (laidOut)
            {
                return;
            }

            laidOut = true;
            int size = RootRecord.LayoutAt(0, Layout);
            if (data == null || data.Length != size)
            {
                var newData = new byte[size];
                var newChanged = new bool[size];
                if (data != null)
                {
                    Array.Copy(data, newData, Math.Min(size, data.Length));
                    Array.Copy(changed, newChanged, Math.Min(size, changed.Length));
                }

                data = newData;
                changed = newChanged;
            }
        }

        /// <summary>
        /// Takes a new layout; the records are laid out again and the bytes sized for it, so the
        /// caller must move the values itself.
        /// </summary>
        public void ChangeLayout(DataLayout layout)
        {
            Layout = layout;
            laidOut = false;
            data = null;
            changed = null;
            EnsureLayout();
        }

        public byte[] Read(int offset, int size)
        {
            EnsureLayout();
            var result = new byte[size];
            Array.Copy(data, offset, result, 0, size);
            return result;
        }

        public void Write(int offset, byte[] bytes, int size)
        {
            EnsureLayout();
            Array.Copy(bytes, 0, data, offset, Math.Min(size, bytes.Length));
        }

        public bool IsChanged(int offset, int size)
        {
            EnsureLayout();
            for (int i = offset; i < offset + size && i < changed.Length; i++)
            {
                if (changed[i])
                {
                    return true;
                }
            }

            return false;
        }

        public void SetChanged(int offset, int size, bool isChanged)
        {
            EnsureLayout();
            for (int i = offset; i < offset + size && i < changed.Length; i++)
            {
                changed[i] = isChanged;
            }
        }

        /// <summary>
        /// Whether element index of array (laid out like element) was changed.
        /// </summary>
        public bool IsRecordInArrayChanged(Tea2PlusArrayRecord array, Tea2PlusValueRecord element, int index)
        {
            return IsChanged(array.ElementOffset(index), element.StorageDataSize);
        }

        public void ResetRecordInArrayChanged(Tea2PlusArrayRecord array, Tea2PlusValueRecord element, int index, bool isChanged)
        {
            SetChanged(array.ElementOffset(index), element.StorageDataSize, isChanged);
        }

        /// <summary>
        /// The values of a primitive array as one typed array.
        /// </summary>
        public PrimitiveArray GetArray(Tea2PlusArrayRecord array)
        {
            var values = array.Select(e => ((IPrimitiveRecord)e).Value).ToList();
            return ToPrimitiveArray(values.Select(v => v == null ? null : v.Value).ToArray(), values.FirstOrDefault()?.Type ?? typeof(object));
        }

        /// <summary>
        /// The values of the primitive array that is element index of array, where nested is the
        /// definition of that inner array.
        /// </summary>
        public PrimitiveArray GetArrayInArray(Tea2PlusArrayRecord array, Tea2PlusValueRecord nested, int index)
        {
            var inner = (Tea2PlusArrayRecord)array[index];
            return GetArray(inner);
        }

        private static PrimitiveArray ToPrimitiveArray(object[] values, Type type)
        {
            Array typed = Array.CreateInstance(type, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                typed.SetValue(values[i], i);
            }

            return new PrimitiveArray(type, typed);
        }
    }
}
