/*
 * Holds a MID byte paired with an optional MSW name as a value that can be copied, compared and
 * printed. Equality and the hash both cover the pair, so instances can serve as dictionary keys.
 * ToString writes the MID as a decimal number and appends a comma and the MSW only when one is
 * set.
 */
namespace Torronix.ApciPlus.Tea2 {

	[System.Serializable]
	public class MidMswTuple {

		#region Construction

		/// <summary>
		/// Create a new instance from an existing one.
		/// </summary>
		public MidMswTuple(MidMswTuple tuple) { Mid = tuple.Mid; Msw = tuple.Msw; }

		/// <summary>
		/// Create a new instance when we only have a MID.
		/// </summary>
		public MidMswTuple(byte mid) : this(mid, null) { }

		/// <summary>
		/// Full constructor.
		/// </summary>
		public MidMswTuple(byte mid, string msw) { Msw = msw; Mid = mid; }

		#endregion Construction

		#region Properties

		/// <summary>
		/// Get The name of the MSW.
		/// </summary>
		public string Msw { get; set; }

		/// <summary>
		/// Get the MID.
		/// </summary>
		public byte Mid { get; set; }

		/// <summary>
		/// Format the instance.
		/// </summary>
		public override string ToString() {
			var str = new System.Text.StringBuilder();
			str.Append(string.Format("{0}", Mid));
			// With no MSW the text is just the number, so MID 12 gives "12", while MSW "abc" gives
			// "12,abc".
			if (Msw != null) { 
				str.Append(',');
				str.Append(Msw);
			} 
			return str.ToString();
		}

		#endregion Properties

		public virtual object Clone() { return new MidMswTuple(this); }

		#region EqualsAndHashCode
		
		public override bool Equals(object other) { return Equals(other as MidMswTuple); }

		public virtual bool Equals(MidMswTuple other) { return CheckIfEqual(other); }

		internal bool CheckIfEqual(MidMswTuple other) { 
			if ((object)other == null) return false;
			if (other.GetType() != GetType()) return false;
			if (Mid != other.Mid) return false;
			// A null MSW matches only another null MSW, and names compare with ordinal string
			// equality, so case differences count.
			return (Msw != null) ? Msw == other.Msw : other.Msw == null;
		}

		public override int GetHashCode() { 
			return Mid.GetHashCode() ^ (Msw == null ? 0 : Msw.GetHashCode());
		}

		#endregion EqualsAndHashCode


	} // public class MidMswTuple
} // namespace
