/*
 * Holds an ordered pair of names, Greater and Less. Equality compares both fields in that order,
 * and ToString prints them as "Less < Greater".
 */
namespace Torronix.ApciPlus.Architecture.Entities
{
    [System.Serializable]
    public class Relation
    {
        public readonly string Greater;
        public readonly string Less;

        public Relation(string greater, string less)
        {
            Greater = greater;
            Less = less;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            // Requires the exact runtime type, so a subclass instance and a base instance are
            // never equal.
            if (GetType() != obj.GetType()) { return false; }
            var other = obj as Relation;
            if (other == null) { return false; }

            return (Less.Equals(other.Less) && Greater.Equals(other.Greater));
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so Relation("a","b") and Relation("b","a") share a hash even
            // though Equals says they differ.
            return Less.GetHashCode() ^ Greater.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} < {1}", Less, Greater);
        }
    }
}
