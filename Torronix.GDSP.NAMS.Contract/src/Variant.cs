/*
 * Pairs a family id with a variant id.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Variant
    {
        public string FamilyId { get; set; }
        public string VariantId { get; set; }
    }
}
