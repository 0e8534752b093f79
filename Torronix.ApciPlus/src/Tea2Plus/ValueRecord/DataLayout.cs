/*
 * Describes how values are laid out in target memory: the byte order, plus the alignment of 2-, 4-
 * and 8-byte values and of structures. It is an immutable value type compared field by field. The
 * == operator backs Equals, and the hash combines all fields with XOR.
 */
using System;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;


namespace Torronix.ApciPlus.Tea2Plus.ValueRecord {

	/// <summary>
	/// Data layout on the target
	/// Indicates how to access data on the target
	/// </summary>
	[Serializable]
	public struct DataLayout { 
		static readonly DoubleLog log = new DoubleLog(typeof(DataLayout));
		public DataLayout(bool isBigEndian, int alignment2, int alignment4, int alignment8, int structAlignment) : this() { 
			// Each alignment is checked to lie between 1 and its own value size; StructAlignment
			// is stored without any range check.
			Check.InRange.Require(log, alignment2 > 0 && alignment2 <= 2, "alignment2", alignment2, "valid range for alignment2: 0 < alignment2 <= 2");
			Check.InRange.Require(log, alignment4 > 0 && alignment4 <= 4, "alignment4", alignment4, "valid range for alignment8: 0 < alignment4 <= 4");
			Check.InRange.Require(log, alignment8 > 0 && alignment8 <= 8, "alignment8", alignment8, "valid range for alignment8: 0 < alignment8 <= 8");
			IsBigEndian = isBigEndian;
			Alignment2 = alignment2;
			Alignment4 = alignment4;
			Alignment8 = alignment8;
			StructAlignment = structAlignment;
		}

		/// <summary>
		/// All alignments are 1 here, so this layout puts no alignment requirement on any value.
		/// </summary>
		public DataLayout(bool isBigEndian) : this() { 
			IsBigEndian = isBigEndian;
			Alignment2 = 1;
			Alignment4 = 1;
			Alignment8 = 1;
			StructAlignment = 1;
		}

		public static bool operator ==(DataLayout dl1, DataLayout dl2) {
			return dl1.IsBigEndian == dl2.IsBigEndian
			&& dl1.Alignment2 == dl2.Alignment2
			&& dl1.Alignment4 == dl2.Alignment4
			&& dl1.Alignment8 == dl2.Alignment8
			&& dl1.StructAlignment == dl2.StructAlignment;
		}

		public static bool operator !=(DataLayout dl1, DataLayout dl2) { return !(dl1 == dl2); }

		public override bool Equals(object obj) { return obj is DataLayout && this == (DataLayout)obj; }

		/// <summary>
		/// XOR lets some different layouts share a hash: with the other fields equal, Alignment2 1
		/// and Alignment4 2 give the same hash as 2 and 1. Equality still tells them apart.
		/// </summary>
		public override int GetHashCode() {
			return IsBigEndian.GetHashCode() 
			^ Alignment2.GetHashCode()
			^ Alignment4.GetHashCode() 
			^ Alignment8.GetHashCode() 
			^ StructAlignment.GetHashCode();
		}

		public bool IsBigEndian { get; private set; }

		public int Alignment2 { get; private set; }

		public int Alignment4 { get; private set; }

		public int Alignment8 { get; private set; }

		public int StructAlignment { get; private set; }
	} // struct DataLayout
} // namespace
