/*
 * Snapshot record: an enumerable set of extended parameters addressable by position or parameter
 * ID, with its record number, a value flag, an error list, Add and Clone.
 */
using System;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Tea2Plus.Entities
{
    public interface ISnapshot : IEnumerable<IParameterEx>
    {
        List<Exception> Errors { get; }
		IParameterEx this[int index] { get; }
		IParameterEx this[ITea2PlusParameterId parameterId] { get; }
	    bool Equals(object other);
	    bool Equals(ISnapshot other);
	    int GetHashCode();
		SnapshotRecordNumber RecordNumber { get; }
        bool HasValue { get; }
        int Count { get; }
        void Add(IParameterEx parameter);
        ISnapshot Clone();
    }
}
