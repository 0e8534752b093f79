/*
 * Holds two IdenticalCompuMethodFormula objects, one per conversion direction, both built from the
 * same globalId, and reports the Identical category. Equality and hashing depend only on those two
 * formulas.
 */
using System;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// An IdenticalCompuMethod is a special CompuMethod where the formula is the identity function.
    /// </summary>
    [Serializable]
    public sealed class IdenticalCompuMethod : ICompuMethod, IEquatable<ICompuMethod>
    {
        /// <summary>
        /// The constructor is private, so this factory is the only way to create an instance.
        /// </summary>
        public static IdenticalCompuMethod CreateIdenticalCompuMethod(string globalId)
        {
            return new IdenticalCompuMethod(globalId);
        }

        private IdenticalCompuMethod(string globalId)
        {
            // Each direction gets its own formula object.
            InternalToPhysicalFormula = new IdenticalCompuMethodFormula(globalId);
            PhysicalToInternalFormula = new IdenticalCompuMethodFormula(globalId);
        }

        public CompuMethodFormulaCategory Category { get { return CompuMethodFormulaCategory.Identical; } }

        public ICompuMethodFormula InternalToPhysicalFormula { get; private set; }
        public ICompuMethodFormula PhysicalToInternalFormula { get; private set; }

        /// <summary>
        /// Compares the formulas direction by direction, so the category and concrete type of other
        /// play no part.
        /// </summary>
        public bool Equals(ICompuMethod other)
        {
            return InternalToPhysicalFormula.Equals(other.InternalToPhysicalFormula)
                && PhysicalToInternalFormula.Equals(other.PhysicalToInternalFormula);
        }

        public override bool Equals(object obj)
        {
            // Any ICompuMethod goes to the formula comparison; other objects fall back to
            // reference equality.
            if (obj is ICompuMethod)
            {
                return Equals(obj as ICompuMethod);
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // XORs the two formula hashes, so it uses the same members as Equals.
            return this.InternalToPhysicalFormula.GetHashCode()
                ^ this.PhysicalToInternalFormula.GetHashCode();
        }
    }
}
