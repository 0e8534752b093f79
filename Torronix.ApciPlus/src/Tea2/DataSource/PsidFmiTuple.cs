/*
 * Pairs a short PSID with a byte FMI and compares the pairs by value, so that they can act as
 * keys.
 */
using System;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    [Serializable]
    public class PsidFmiTuple
    {
        public short PSID { get; set; }

        public byte FMI { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as PsidFmiTuple;

            if (other == null)
            {
                return false;
            }

            return (PSID == other.PSID) && (FMI == other.FMI);
        }

        public override int GetHashCode()
        {
            // Example: PSID 5 and FMI 3 give 5 ^ 3 = 6; tuples that are equal always produce the
            // same hash.
            return PSID ^ FMI;
        }

        public override string ToString()
        {
            return $"PSID: {PSID}, FMI:{FMI}";
        }
    }
}
