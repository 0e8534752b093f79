/*
 * Value type for an addressing tuple: source address, target address, target address type and an
 * optional address extension. CompareTo orders by SA, then TAType, then TA, and sorts a missing
 * extension before any present one; Equals uses that same order. The Swap methods return copies
 * with the addresses exchanged.
 */
using System;

namespace Torronix.ApciPlus.Utilities
{
  /// <summary>
  /// Structure containing addressing information.
  /// </summary>
  [Serializable()]
  public struct AI : IComparable<AI>, IEquatable<AI>
  {
    #region Private variables

    private ushort sa;
    private ushort ta;
    private TAType taType;
    private ushort? ae;
    #endregion

    #region Construction

    ///<COMPLIANCE>PTS_4_1_1_1_2_3_2 </COMPLIANCE>
    public AI(ushort sa, ushort ta, TAType taType)
    {
      this.sa = sa;
      this.ta = ta;
      this.taType = taType;
      this.ae = null;
    }

    public AI(ushort sa, ushort ta, TAType taType, ushort ae)
    {
      this.sa = sa;
      this.ta = ta;
      this.taType = taType;
      this.ae = ae;
    }
    #endregion

    #region Properties

    public ushort SA => sa;
    public ushort TA => ta;
    public TAType TAType => taType;
    public bool IsExtensionUsed => ae != null;
    /// <summary>
    /// Throws when no extension was given, so check IsExtensionUsed first.
    /// </summary>
    public ushort AE => ae.Value;

    /// <summary>
    /// Keeps only the low 8 bits, e.g. TA 0x1234 gives 0x34. AEbyte throws when there is no
    /// extension.
    /// </summary>
    public byte TAbyte => (byte)ta;
    public byte SAbyte => (byte)sa;
    public byte AEbyte => (byte)ae;

    #endregion

    public int CompareTo(AI other)
    {
      if (sa != other.sa)
        return sa.CompareTo(other.sa);
      if (taType != other.taType)
        return taType.CompareTo(other.taType);
      if (ta != other.ta)
        return ta.CompareTo(other.ta);
      if (ae != null && other.ae == null)
        return 1;
      if (ae == null && other.ae != null)
        return -1;
      if (ae == null)
        return 0;
      return ae.Value.CompareTo(other.ae.Value);
    }

    public bool Equals(AI other)
    {
      return CompareTo(other) == 0;
    }

    public override string ToString()
    {
      // Example: SA 0xF1, physical, TA 0x18, AE 5 gives "f1 PHYS 18,05". Any TAType other than
      // Physical prints FUNC.
      string s = string.Format("{0:x2} {1} {2:x2}", sa, taType == TAType.Physical ? "PHYS" : "FUNC", ta);
      if (ae != null)
        s += string.Format(",{0:x2}", ae.Value);
      return s;
    }

    public AI Swap()
    {
      AI n = this;
      n.sa = this.ta;
      n.ta = this.sa;
      return n;
    }    

    /// <summary>
    /// Example: SA 0xF1 functional TA 0x7DF with ta 0x18 gives SA 0x18 and TA 0xF1. TAType stays
    /// Functional.
    /// </summary>
    internal AI Swap(ushort ta)
    {
      if (taType != TAType.Functional)
        throw new ArgumentException("Swap with TA only applies for functional addressing");
      AI n = this;
      n.sa = ta;
      n.ta = this.sa;
      return n;
    }
  }
}
