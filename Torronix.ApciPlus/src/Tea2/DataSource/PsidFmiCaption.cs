/*
 * Pairs two caption strings and compares them by value, so that instances can serve as keys in
 * sets or dictionaries.
 */
using System;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Tea2.DataSource
{
    [Serializable]
    public class PsidFmiCaption
    {
        private static readonly DoubleLog log = new DoubleLog(typeof (PsidFmiCaption));

        public PsidFmiCaption(string psidCaption, string fmiCaption)
        {
            PsidCaption = psidCaption;
            FmiCaption = fmiCaption;
        }

        public string PsidCaption { get; set; }
        public string FmiCaption { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as PsidFmiCaption;

            if (other == null)
            {
                return false;
            }

            // Both captions are compared with string.Equals, which compares them ordinally.
            return (FmiCaption.Equals(other.FmiCaption) &&
                    PsidCaption.Equals(other.PsidCaption));
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so swapped captions such as ("A","B") and ("B","A") hash alike
            // even though they are not equal.
            return (PsidCaption.GetHashCode() ^ FmiCaption.GetHashCode());
        }
    }
}
