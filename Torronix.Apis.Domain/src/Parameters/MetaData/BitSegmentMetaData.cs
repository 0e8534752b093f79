/*
 * Describes one segment of a bitfield: a bit range given by start bit and length, plus a map from
 * raw segment values to names. It does not implement IMetaData itself and is held by
 * BitfieldMetaData as a named element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.Domain.Parameters.MetaData
{
    public class BitSegmentMetaData
    {
        public IReadOnlyDictionary<int, string> Variations { get; }
        public int StartBit { get; }
        public int LengthInBits { get; }

        public BitSegmentMetaData(IReadOnlyDictionary<int, string> variations, int startBit, int lengthInBits)
        {
            Variations = variations;
            StartBit = startBit;
            LengthInBits = lengthInBits;
        }

        public override bool Equals(object obj)
        {
            // Variations are sorted by key before comparing, so dictionaries with the same pairs
            // match whatever their enumeration order; for example {1:"On",0:"Off"} equals
            // {0:"Off",1:"On"}.
            if (obj is BitSegmentMetaData other
                && other.Variations.OrderBy(x => x.Key).SequenceEqual(this.Variations.OrderBy(x => x.Key))
                && this.StartBit == other.StartBit)
            {
                return this.LengthInBits == other.LengthInBits;
            }
            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = -977272849;
            hashCode = hashCode * -1521134295 + ContentHash.ByKey(0, Variations);
            hashCode = hashCode * -1521134295 + StartBit.GetHashCode();
            hashCode = hashCode * -1521134295 + LengthInBits.GetHashCode();
            return hashCode;
        }
    }
}
