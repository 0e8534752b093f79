/*
 * Enumerators over records that hold their elements by index (arrays, axes, matrix dimensions):
 * they yield element 0 up to Size - 1, reading the size and each element when they get there, and
 * start over on Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
    internal class IndexedRecordEnumerator<T> : IEnumerator<T>
    {
        private readonly Func<int> count;
        private readonly Func<int, T> item;
        private int index = -1;

        public IndexedRecordEnumerator(Func<int> count, Func<int, T> item)
        {
            // Null delegates are rejected here, so later calls need no checks.
            this.count = count ?? throw new ArgumentNullException(nameof(count));
            this.item = item ?? throw new ArgumentNullException(nameof(item));
        }

        public T Current
        {
            get
            {
                // The size is read again on every access, so a record that shrank after MoveNext
                // makes Current throw instead of reading past its end.
                if (index < 0 || index >= count())
                {
                    throw new InvalidOperationException("The enumerator is not on an element.");
                }

                return item(index);
            }
        }

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            // The index never goes past the size, so calls after the end keep returning false;
            // with size 2 the calls give true (0), true (1), false (2), false (still 2).
            if (index < count())
            {
                index++;
            }

            return index < count();
        }

        public void Reset()
        {
            index = -1;
        }

        public void Dispose()
        {
        }
    }

    internal class MatrixDimensionRecordEnumerator<T> : IndexedRecordEnumerator<T>
    {
        /// <summary>
        /// The element is cast through object to T, so a wrong T throws InvalidCastException when
        /// Current is read, not when the enumerator is built.
        /// </summary>
        public MatrixDimensionRecordEnumerator(MatrixDimension dimension)
            : base(() => dimension.Size, i => (T)(object)dimension[i])
        {
        }
    }

    internal class MatrixDimensionLeafRecordEnumerator<T> : IndexedRecordEnumerator<T>
    {
        public MatrixDimensionLeafRecordEnumerator(MatrixDimensionLeaf leaf)
            : base(() => leaf.Size, i => (T)(object)leaf[i])
        {
        }
    }
}
