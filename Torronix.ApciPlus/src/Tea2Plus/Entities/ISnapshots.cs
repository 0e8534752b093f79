/*
 * Enumerable collection of snapshots addressable by record number or by position, with membership
 * checks by key or item, equality and Clone.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface ISnapshots : IEnumerable<ISnapshot>
    {
        bool Equals(object other);
        bool Equals(ISnapshots other);
        int GetHashCode();
        bool Contains(SnapshotRecordNumber key);
        int Count { get; }
		ISnapshot this[SnapshotRecordNumber key] { get; }
    	bool Contains(ISnapshot item);
		ISnapshot this[int index] { get; }
    	ISnapshots Clone();
    }
}
