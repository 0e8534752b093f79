/*
 * Extends the generic hardware status with indexed and enumerable access to BytePair entries, plus
 * one typed property per link or vendor slot.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Rp1210;

namespace Torronix.ApciPlus.GenericRp1210
{
    public interface IRp1210HardwareStatus : IHardwareStatus, IEnumerable<BytePair>
    {
        /// <summary>
        /// Index and Count give positional access alongside enumeration.
        /// </summary>
        BytePair this[int index] { get; }

        int Count { get; }

        HardwareDevice HardwareDevice { get; }

        SaeJ1939Link SaeJ1939Link { get; }

        SaeJ1708Link SaeJ1708Link { get; }

        IsoCanLink IsoCanLink { get; }

        SaeJ1850Link SaeJ1850Link { get; }

        Iso15765Link Iso15765Link { get; }

        VendorSpecificBytePair Vendor1 { get; }

        VendorSpecificBytePair Vendor2 { get; }

        VendorSpecificBytePair Vendor3 { get; }
    }
}
