/*
 * Extends MidMswTuple with an optional Dst1 string and carries that string through cloning, the
 * text form, equality and the hash. ToString joins Mid with whichever of Msw and Dst1 are set,
 * separating them with commas.
 */
using System;
using System.Text;

namespace Torronix.ApciPlus.Tea2
{
    [Serializable]
    public class MidMswDst1Tuple : MidMswTuple
    {
        /// <summary>
        /// Copy constructor used by Clone; base(tuple) takes care of the inherited parts.
        /// </summary>
        private MidMswDst1Tuple(MidMswDst1Tuple tuple)
            : base(tuple)
        {
            Dst1 = tuple.Dst1;
        }

        public MidMswDst1Tuple(byte mid)
            : this(mid, null, null)
        {
        }

        public MidMswDst1Tuple(byte mid, string msw)
            : this(mid, msw, null)
        {
        }

        public MidMswDst1Tuple(byte mid, string msw, string dst1)
            : base(mid, msw)
        {
            Dst1 = dst1;
        }

        public string Dst1 { get; set; }

        public override object Clone()
        {
            return new MidMswDst1Tuple(this);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Mid);

            // Example: Mid 12 with Msw null and Dst1 "A" gives "12,A", the same text as Mid 12
            // with Msw "A" and no Dst1.
            if (Msw != null)
            {
                builder.Append(',');
                builder.Append(Msw);
            }

            if (Dst1 != null)
            {
                builder.Append(',');
                builder.Append(Dst1);
            }

            return builder.ToString();
        }

        public override bool Equals(MidMswTuple other)
        {
            // A MidMswTuple that is not a MidMswDst1Tuple becomes null here, and the typed
            // overload then decides the result.
            return Equals(other as MidMswDst1Tuple);
        }

        public bool Equals(MidMswDst1Tuple other)
        {
            if (!CheckIfEqual(other))
            {
                return false;
            }

            // Two null Dst1 values count as equal; a null value and a non-null value do not.
            return Dst1 != null
                       ? Dst1 == other.Dst1
                       : other.Dst1 == null;
        }

        public override int GetHashCode()
        {
            // A null Dst1 contributes 0, which leaves the base hash unchanged.
            return base.GetHashCode() ^ (Dst1 != null ? Dst1.GetHashCode() : 0);
        }
    }
}
