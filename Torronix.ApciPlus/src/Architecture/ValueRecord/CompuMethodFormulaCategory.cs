/*
 * Names the three formula kinds, although ICompuMethodFormula.Category itself is typed as a
 * string.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public enum CompuMethodFormulaCategory
    {
        Identical,
        Linear,
        Rational,
    }
}
