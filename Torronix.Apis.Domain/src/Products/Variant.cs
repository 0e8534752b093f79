/*
 * Pairs a family id with a variant id, as collected by a Product. Equality compares both strings
 * ordinally and case-sensitively, and the hash combines them the same way.
 */
using System;

namespace Torronix.Apis.Domain.Products
{
    public class Variant
    {
        public string FamilyId { get; }
        public string VariantId { get; }

        public Variant(string familyId, string variantId)
        {
            FamilyId = familyId;
            VariantId = variantId;
        }

        public override string ToString()
        {
            // Joins the two ids with a single space, so ("F1", "V2") prints as "F1 V2".
            return FamilyId + " " + VariantId;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Variant;
            if (other == null)
            {
                return false;
            }

            return string.Equals(FamilyId, other.FamilyId) && string.Equals(VariantId, other.VariantId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((FamilyId != null ? FamilyId.GetHashCode() : 0)*397) ^ (VariantId != null ? VariantId.GetHashCode() : 0);
            }
        }
    }
}
