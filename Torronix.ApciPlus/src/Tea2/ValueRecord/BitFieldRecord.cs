/*
 * Holds a bit-field parameter whose members each map to a bit range inside one shared DataStorage.
 * In scalar form the storage holds a single element containing the whole integer. In table form it
 * holds one element per byte, DataSize elements in all. Every BitFieldMemberRecord is built over
 * that same storage, so writing a member changes the record's BitField and its change flags.
 * Cloning copies the storage and rebinds new member records to the copy, and equality compares
 * member count, byte size and the members in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Tea2.DataSource;

namespace Torronix.ApciPlus.Tea2.ValueRecord
{
	[Serializable]
	internal class BitFieldRecord : IBitFieldRecord, ValueRecord
	{
		private readonly bool isTableType;
		private readonly List<BitFieldMemberRecord> members = new List<BitFieldMemberRecord>();
		private readonly DataStorage storage;
		private Tea2Parameter parameter;

		public BitFieldRecord(IBitFieldSignalDetails bitFieldDetails, bool isTableType)
		{
			this.isTableType = isTableType;
			DataSize = bitFieldDetails.NumberOfBytes;
			// A table keeps one double per byte, so a 4-byte field gets 4 elements; otherwise one
			// element holds the whole integer whatever DataSize is.
			storage = new DataStorage(isTableType ? DataSize : 1);

			// Members are kept in definition order; lookup, Equals and DefinitionEquals all depend
			// on that order.
			foreach (BitFieldMember member in bitFieldDetails.Members)
				members.Add(new BitFieldMemberRecord(member, storage, isTableType));
		}

		private BitFieldRecord(BitFieldRecord other)
		{
			this.isTableType = other.isTableType;
			DataSize = other.DataSize;
			// The storage is cloned before the members are rebuilt, so the copy's members write
			// into the copy's own storage and not into the source's.
			storage = (DataStorage) other.storage.Clone();

			foreach (IBitFieldMemberRecord member in other)
				members.Add(new BitFieldMemberRecord((BitFieldMemberRecord) member, storage));
		}

		#region IValueRecord Members

		public RecordType RecordType
		{
			get { return RecordType.BitField; }
		}

		public bool IsPrimitive
		{
			get { return false; }
		}

		public bool IsStruct
		{
			get { return false; }
		}

		public bool IsArray
		{
			get { return false; }
		}

		public bool IsMatrix
		{
			get { return false; }
		}

		public bool IsAxis
		{
			get { return false; }
		}

		public bool IsBitField
		{
			get { return true; }
		}

		public bool IsBlob
		{
			get { return false; }
		}

		public bool HasValue
		{
			get { return storage.HasValue; }
		}

		public bool IsValueChanged
		{
			get
			{
				// Asking for change state before any value exists throws instead of reporting
				// false.
				if (!storage.HasValue)
					throw new InvalidOperationException("The value record does not have a value.");
				return storage.IsAnyValueChanged();
			}
		}

		public void ResetValueChanged()
		{
			// This and SetValueChanged have no effect until the storage has values, because
			// DataStorage only resets a change array that already exists.
			storage.ResetAllChanged(false);
		}

		public void SetValueChanged()
		{
			storage.ResetAllChanged(true);
		}

		#endregion

		#region IDataRecord Members

		public int DataSize { get; }

		#endregion

		#region IEnumerable<IBitFieldMemberRecord> Members

		public IEnumerator<IBitFieldMemberRecord> GetEnumerator()
		{
			return members.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}


		#endregion

		#region IBitFieldRecord Members

		public IDictionary<string, IBitFieldMemberRecord> Members
		{
			get
			{
				// A new sorted dictionary is built on every access, so callers get members ordered
				// by identifier, not by bit position; two members with the same identifier make
				// Add throw.
				IDictionary<string, IBitFieldMemberRecord> values = new SortedDictionary<string, IBitFieldMemberRecord>();
				foreach (BitFieldMemberRecord member in members)
					values.Add(member.Identifier, member);
				return values;
			}
		}

		IBitFieldMemberRecord IBitFieldRecord.this[string name]
		{
			get { return this[name]; }
		}

		public ulong BitField
		{
			// Reads the storage as one unsigned integer and throws if any element is not a whole
			// number, or in table form is not a byte.
			get { return storage.GetUlongValue(isTableType); }
		}

		public int Size
		{
			get { return DataSize; }
		}

		#endregion

		public BitFieldMemberRecord this[string name]
		{
			get
			{
				// Identifiers are matched with case-sensitive ordinal comparison, and the first
				// match wins.
				int index = GetIndex(name);
				if (index > -1)
					return members[index];

				throw new ArgumentException(string.Format("Member {0} does not exist in struct!", name));
			}
		}

		private int GetIndex(string name)
		{
			return members.FindIndex(m => m.Identifier.Equals(name));
		}

		private int Count
		{
			get { return members.Count; }
		}

		#region Equals support

		public override int GetHashCode()
		{
			// Hashing on member count alone stays consistent with Equals, since equal records
			// always have the same count.
			return Count.GetHashCode();
		}

		public override bool Equals(object other)
		{
			return Equals(other as BitFieldRecord);
		}

		public bool Equals(IValueRecord other)
		{
			return Equals(other as BitFieldRecord);
		}

		public bool Equals(BitFieldRecord other)
		{
			// A null argument gives false here, because the null-conditional makes the count
			// comparison fail.
			if (!(Count == other?.Count && DataSize == other.DataSize))
				return false;

			// Value equality is left to each member record's Equals, compared pairwise in order.
			return members.SequenceEqual(other.members);
		}

		#endregion

		public object Clone()
		{
			return new BitFieldRecord(this);
		}

		public bool DefinitionEquals(IValueRecord other)
		{
			return DefinitionEquals(other as BitFieldRecord);
		}

		private bool DefinitionEquals(BitFieldRecord other)
		{
			if (!(Count == other?.Count && DataSize == other.DataSize))
				return false;
			for (int i = 0; i < Count; ++i)
			{
				// This checks only identifiers and each member's definition, so two records
				// holding different values can still match.
				if (!members[i].Identifier.Equals(other.members[i].Identifier) || !members[i].ValueRecord.DefinitionEquals(other.members[i].ValueRecord))
					return false;
			}
			return true;
		}

		#region Import/Export

		public XElement ExportValueItem()
		{
			throw new NotSupportedException();
		}

		public XElement ExportValueItem(bool useDefaultCaptions)
		{
			throw new NotSupportedException();
		}

		public void ImportValueItem(XElement item)
		{
			throw new NotSupportedException();
		}

		public XElement ExportDefinitionItem()
		{
			throw new NotSupportedException();
		}

		public IEnumerable<XElement> ExportGlobalObjectsFromRecord()
		{
			throw new NotSupportedException();
		}

		public Tea2Parameter Parameter
		{
			get { return parameter; }
			set
			{
				// The parameter can be set only once and later assignments are ignored; the first
				// value is also pushed down to every member's value record.
				if (Parameter == null)
				{
					parameter = value;
					foreach (BitFieldMemberRecord member in members)
						member.ValueRecord.Parameter = value;
				}
			}
		}

		public double[] DataArray
		{
			get { return storage.ValueArray; }
		}

		public void SetValue(double[] values)
		{
			// The array length must equal the storage size, which is 1 in scalar form and DataSize
			// in table form; all change flags are cleared.
			storage.CreateInitialStorage(values);
		}

		#endregion
	}
}
