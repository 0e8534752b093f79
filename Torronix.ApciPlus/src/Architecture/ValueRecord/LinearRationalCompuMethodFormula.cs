/*
 * Converts a raw internal value into a physical one by adding a pre-offset, multiplying by a
 * resolution, adding an offset and optionally taking the reciprocal. The constructor validates the
 * constants and stores them as doubles. Compute applies them, GetReverse builds the formula that
 * undoes the linear part, and ToString fills numeric constants into a display expression. Equality
 * and hashing depend only on the three constants and Invert.
 */
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Serializable]
    public sealed class LinearRationalCompuMethodFormula : ICompuMethodFormula, IEquatable<ICompuMethodFormula>
    {
        #region Fields
        /// <summary>
        /// The three constants are held as doubles and exposed through PrimitiveValue properties,
        /// which convert on every get and set.
        /// </summary>
        private double resolution;
        private double preOffset;
        private double offset;
        private static readonly DoubleLog log = new DoubleLog(typeof(LinearRationalCompuMethodFormula));
        #endregion
        #region Constructors
        public LinearRationalCompuMethodFormula(PrimitiveValue resolution, PrimitiveValue preOffset, PrimitiveValue offset, bool invert, String globalId)
        {
            Check.NotNull.Require(log, resolution, "resolution");
            // Resolution must be nonzero because GetReverse divides by it; the null check above
            // runs first, so this conversion never sees null.
            Check.InRange.Require(log, (double)resolution != 0, "resolution", resolution, "resolution cannot be 0");
            Check.NotNull.Require(log, preOffset, "preOffset");
            Check.NotNull.Require(log, offset, "offset");
            Check.NotNull.Require(log, globalId, "globalId");

            this.Resolution = resolution;
            this.PreOffset = preOffset;
            this.Offset = offset;
            this.Invert = invert;
            this.Id = globalId;
            // Starts empty, so ToString substitutes only the constants that callers add here.
            this.FormulaConstants = new Dictionary<String, double>();
        }
        #endregion
        #region State
        public PrimitiveValue Resolution { get { return (PrimitiveValue)this.resolution; } private set { this.resolution = (double)value; } }
        public PrimitiveValue PreOffset { get { return (PrimitiveValue)this.preOffset; } private set { this.preOffset = (double)value; } }
        public PrimitiveValue Offset { get { return (PrimitiveValue)this.offset; } private set { this.offset = (double)value; } }
        public Boolean Invert { get; private set; }
        public String Id { get; private set; }
        public Dictionary<String, double> FormulaConstants { get; private set; }
        /// <summary>
        /// Expression and Category can be set freely and take no part in equality or hashing.
        /// </summary>
        public String Expression { get; set; }
        public String Category { get; set; }
        #endregion

        #region IEquatable<ICompuMethodFormula> Members

        /// <copydoc cref="IEquatable&lt;ICompuMethodFormula&gt;.Equals(Object)"/>
        public override Boolean Equals(Object obj)
        {
            return obj is ICompuMethodFormula && this.Equals(obj as ICompuMethodFormula);
        }

        /// <copydoc cref="IEquatable&lt;ICompuMethodFormula&gt;.GetHashCode()"/>
        public override Int32 GetHashCode()
        {
            // XOR of the three constants' and Invert's hashes, so formulas that are equal under
            // Equals also hash alike.
            return this.Resolution.GetHashCode() ^ this.PreOffset.GetHashCode() ^ this.Offset.GetHashCode() ^ this.Invert.GetHashCode();
        }

        /// <copydoc cref="IEquatable&lt;ICompuMethodFormula&gt;.Equals(!!0)"/>
        public Boolean Equals(ICompuMethodFormula other)
        {
            // Any other formula type, or null, compares unequal.
            if (!(other is LinearRationalCompuMethodFormula))
            {
                return false;
            }

            LinearRationalCompuMethodFormula o = other as LinearRationalCompuMethodFormula;
            // Only the three constants and Invert decide equality; Id and the display fields are
            // not compared.
            return
                (this.Invert == o.Invert)
                &&
                (this.Resolution == o.Resolution)
                &&
                (this.PreOffset == o.PreOffset)
                &&
                (this.Offset == o.Offset);
        }
        #endregion

        #region ICompuMethodFormula
        /// <summary>
        /// Computes ((input + PreOffset) * Resolution) + Offset. For example, input 10 with
        /// PreOffset -2, Resolution 0.5 and Offset 3 gives (8 * 0.5) + 3 = 7, or 1/7 when Invert is
        /// set.
        /// </summary>
        public PrimitiveValue Compute(PrimitiveValue input)
        {
            PrimitiveValue temp = input + this.PreOffset;
            temp *= this.Resolution;
            temp += this.Offset;

            return this.Invert ? 1 / temp : temp;
        }
        #endregion

        public LinearRationalCompuMethodFormula GetReverse()
        {
            Check.Assert(log, (double)this.Resolution != 0, "illegal Resolution: {0}", this.Resolution);
            // Solving y = (x + p) * r + o for x gives (y - o) / r - p, so the new formula uses
            // resolution 1/r, pre-offset -o and offset -p. With r 0.5, p -2 and o 3, it maps 7
            // back to (7 - 3) * 2 + 2 = 10; the Id is kept.
            return new LinearRationalCompuMethodFormula(1d / this.Resolution, -this.Offset, -this.PreOffset, false, this.Id);
        }

        public override String ToString()
        {
            String s = this.Expression;
            foreach (KeyValuePair<String, double> kvp in this.FormulaConstants)
            {
                // Each key is replaced in dictionary order by its value, formatted with the
                // current culture, so the decimal separator follows that culture.
                s = s.Replace(kvp.Key, kvp.Value.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
            return s;
        }
    }
}
