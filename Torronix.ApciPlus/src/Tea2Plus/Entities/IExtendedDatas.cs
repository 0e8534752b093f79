/*
 * Collection of extended data records addressable both by record number and by position. It offers
 * list-style add, insert, remove, copy and index lookup, and exposes the equality comparer used
 * for record numbers.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface IExtendedDatas
    {
        IExtendedDatas Clone();
        bool Equals(IExtendedDatas other);
        bool Contains(ExtendedDataRecordNumber key);
        bool Remove(ExtendedDataRecordNumber key);
		IEqualityComparer<ExtendedDataRecordNumber> Comparer { get; }
		int Count { get; }
		IExtendedData this[ExtendedDataRecordNumber key] { get; }
        void Add(IExtendedData item);
        void Clear();
        bool Contains(IExtendedData item);
        void CopyTo(IExtendedData[] array, int index);
        IEnumerator<IExtendedData> GetEnumerator();
        int IndexOf(IExtendedData item);
        void Insert(int index, IExtendedData item);
        bool Remove(IExtendedData item);
        void RemoveAt(int index);
        /// <summary>
        /// An int argument, including literal 0, selects this positional indexer, while an
        /// ExtendedDataRecordNumber value selects the keyed one.
        /// </summary>
        IExtendedData this[int index] { get; set; }
    }
}
