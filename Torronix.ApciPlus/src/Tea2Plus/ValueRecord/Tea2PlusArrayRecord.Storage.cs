/*
 * Where the elements of an array lie in the storage: one after the other, each taking the stride
 * of the element type (its size rounded up to its alignment). An element is a view of the element
 * type shifted by its index times the stride.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Tea2Plus.ValueRecord
{
    internal sealed partial class Tea2PlusArrayRecord
    {
        private int elementStride;

        private int Stride => ((Tea2PlusArrayRecord)(clonedRecord ?? this)).elementStride;

        internal override int Alignment(DataLayout layout)
        {
            return elementType.Alignment(layout);
        }

        protected override int LayoutContent(int start, DataLayout layout)
        {
            int elementEnd = elementType.LayoutAt(start, layout);
            elementStride = Align(elementEnd - start, elementType.Alignment(layout));
            return start + Size * elementStride;
        }

        /// <summary>
        /// The shift of the view of element index.
        /// </summary>
        internal int ShiftOf(int index)
        {
            return OffsetShift + index * Stride;
        }

        /// <summary>
        /// The storage offset of element index.
        /// </summary>
        internal int ElementOffset(int index)
        {
            return RecordOffset + index * Stride;
        }

        internal override void SetStorage(Tea2PlusStorage newStorage)
        {
            base.SetStorage(newStorage);
            elementType?.SetStorage(newStorage);
        }

        internal override void SetShift(int shift)
        {
            base.SetShift(shift);
            elementType?.SetShift(shift);
        }

        internal override void SetAsArrayElement(Tea2PlusArrayRecord array, int index)
        {
            base.SetAsArrayElement(array, index);
            elementType?.SetShift(OffsetShift);
        }

        internal override IEnumerable<Tea2PlusValueRecord> Leaves()
        {
            return Enumerable.Range(0, Size).SelectMany(i => ((Tea2PlusValueRecord)this[i]).Leaves());
        }
    }
}
