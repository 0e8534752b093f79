using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    /// <summary>
    /// CompuMethod Formula extracted from  Procedure/parameter.xml in APCIdb or returned by the default compu method handler.
    /// </summary>
    public interface ICompuMethodFormula : System.IEquatable<ICompuMethodFormula>
    {
        /// <summary>
        /// Executes the formula on the input primitive - converts physical to internal or internal to physical value
        /// </summary>
        /// <param name="input">The value on which the formula is executed</param>
        /// <returns>The resulting PrimitiveValue</returns>
        PrimitiveValue Compute(PrimitiveValue input);
        /// <summary>
        /// Gets the unique identifier of this formula.
        /// Constant for rational formulas defined in APCIdb. MUST be declared in <see cref="Torronix.ApciPlus.Architecture.Commands.Parameters.Services.ReadCompuMethods.SupportedCompuMethodIdentitiesExtension"/>.
        /// For Identical or Linear formulas it will vary
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Gets the constants for this formula 
        /// </summary>
        Dictionary<string, double> FormulaConstants { get; }
        /// <summary>
        /// Gets the string representation of the formula.
        /// </summary>
        string Expression { get; }
        
        /// <summary>
        /// Gets one of the following categories
        ///    - <see cref="CompuMethodFormulaCategory.Identical"/> - The value is unchanged
        ///    - <see cref="CompuMethodFormulaCategory.Linear"/> - Linear recalculation is applied as shown in the Expression
        ///    - <see cref="CompuMethodFormulaCategory.Rational"/> - A rational function is applied as shown in the Expression.
        /// </summary>
        string Category { get; }
    }
}
