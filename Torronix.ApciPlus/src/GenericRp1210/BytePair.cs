namespace Torronix.ApciPlus.GenericRp1210
{
    /// <summary>
    /// Holds the values and meaning of each byte in the byte pairs that are returned
    /// from the GetHardwareStatus function of the RP1210 API.
    /// </summary>
    internal enum BytePairIndex
    {
        /// <summary>
        /// Values are positions in the byte-pair array returned by GetHardwareStatus, so
        /// renumbering breaks decoding.
        /// </summary>
        HardwareDevice          = 0,
        SaeJ1939Link            = 1,
        SaeJ1708Link            = 2,
        IsoCanLink              = 3,
        SaeJ1850Link            = 4,
        Vendor1                 = 5,
        Vendor2                 = 6,
        Vendor3                 = 7,
        /// <summary>
        /// Iso15765Link sits at 8, after the three vendor pairs, not next to IsoCanLink.
        /// </summary>
        Iso15765Link            = 8,
        Iso9141Link             = 9,
        Kwp2000Link             = 10,
        GmAldlLink              = 11
    }

    /// <summary>
    /// The BytePair records hold two related bytes (of the form xy) returned from the HardwareStatus function.
    /// The first byte xx the state byte, the meaning of the byte depends on the hardware 
    /// </summary>
    public interface IBytePair
    {
        /// <summary>
        /// Pairs are compared by Equals on both bytes rather than by reference.
        /// </summary>
        byte LowByte { get; }
        byte HighByte { get; }
        string Name { get; }
        bool Equals(IBytePair other);
    }
}
