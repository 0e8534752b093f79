/*
 * Pairs a formula that maps internal values to physical ones with a formula that maps them back,
 * and requires both at construction. Two instances are equal when both formulas are equal under
 * the formulas' own Equals. The hash combines the two formula hashes to match that rule.
 */
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;
using System;
using System.Diagnostics.Contracts;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    [Serializable]
    public sealed class CompuMethod : ICompuMethod, IEquatable<ICompuMethod>
    {
        #region Constructors
        /// <summary>
        /// Both directions are required and stored as given; nothing here checks that one formula
        /// undoes the other.
        /// </summary>
        public CompuMethod(ICompuMethodFormula internalToPhysical, ICompuMethodFormula physicalToInternal)
        {
            Check.NotNull.Require(log, internalToPhysical, "internalToPhysical");
            Check.NotNull.Require(log, physicalToInternal, "physicalToInternal");

            this.InternalToPhysicalFormula = internalToPhysical;
            this.PhysicalToInternalFormula = physicalToInternal;
        }
        #endregion
        #region State
        public ICompuMethodFormula InternalToPhysicalFormula { get; private set; }
        public ICompuMethodFormula PhysicalToInternalFormula { get; private set; }
        #endregion
        #region IEquatable<ICompuMethod> Members

        /// <copydoc cref="IEquatable&lt;ICompuMethod&gt;.Equals(Object)"/>
        public override Boolean Equals(Object obj)
        {
            return (obj is ICompuMethod) && (this.Equals(obj as ICompuMethod));
        }

        /// <copydoc cref="IEquatable&lt;ICompuMethod&gt;.GetHashCode()"/>
        public override Int32 GetHashCode()
        {
            // XOR of the two formula hashes. Swapping the formulas between directions gives the
            // same hash, but Equals still tells the two apart.
            return this.InternalToPhysicalFormula.GetHashCode() ^ this.PhysicalToInternalFormula.GetHashCode();
        }

        /// <copydoc cref="IEquatable&lt;ICompuMethod&gt;.Equals(!!0)"/>
        public Boolean Equals(ICompuMethod other)
        {
            return
                (other != null)
                &&
                this.InternalToPhysicalFormula.Equals(other.InternalToPhysicalFormula)
                &&
                this.PhysicalToInternalFormula.Equals(other.PhysicalToInternalFormula);
        }
        #endregion

        #region Fields
        /// <summary>
        /// This field is static, so it is initialized before any constructor runs even though it is
        /// declared last.
        /// </summary>
        private static readonly DoubleLog log = new DoubleLog(typeof(CompuMethod));
        #endregion
    }
}
