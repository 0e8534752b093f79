/*
 * Implements the formula contract for values that need no conversion, so the constructor only
 * records a required identifier and an empty constant table. Equality and hashing both depend on
 * the identifier alone, so formulas with the same identifier collapse to one entry in a hash set
 * or dictionary key.
 */
using Torronix.ApciPlus.Checking;
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Architecture.ValueRecord
{
  
  /// <summary>
  /// Represents a simple formula where input to output map equally.
  /// </summary>
  [Serializable]
  public sealed class IdenticalCompuMethodFormula : ICompuMethodFormula, IEquatable<ICompuMethodFormula>
  {

    private static readonly DoubleLog log = new DoubleLog(typeof(IdenticalCompuMethodFormula));
     
    /// <summary>
    /// Initializes a new instance of the <see cref="IdenticalCompuMethodFormula"/> class.
    /// </summary>
    /// <param name="globalId">The identifier.</param>
    public IdenticalCompuMethodFormula(string globalId)
    {
      // A null identifier is refused here because GetHashCode relies on Id being set.
      Check.NotNull.Require(log, globalId, "globalId");

      Id = globalId;
      // The table is created empty so readers always get a collection, even though y=x uses no
      // constants.
      FormulaConstants = new Dictionary<string, double>();
    }

    /// <summary>
    /// Computes the specified input.
    /// </summary>
    /// <param name="input">The input.</param>
    /// <returns>
    /// A <see cref="PrimitiveValue"/> is the result of the formula's calculation using the parameter values.
    /// </returns>
    /// <seealso cref="ICompuMethodFormula.Compute(PrimitiveValue)"/>
    public PrimitiveValue Compute(PrimitiveValue input)
    {
      // The same instance comes back, not a copy.
      return input;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; private set; }

    /// <summary>
    /// Gets the formula constants.
    /// </summary>
    /// <value>The formula constants.</value>
    public Dictionary<string, double> FormulaConstants { get; private set; }

    /// <summary>
    /// Gets the expression.
    /// </summary>
    /// <value>The expression.</value>
    public string Expression
    {
      get { return "y=x"; }
    }

    public string Category
    {
      get { return "Identical"; }
    }

    public bool Equals(ICompuMethodFormula other)
    {
      // Another formula type with the same Id still compares unequal.
      return other is IdenticalCompuMethodFormula && ((other as IdenticalCompuMethodFormula).Id == Id);
    }

    public override bool Equals(object obj)
    {
      // Null or any non-formula object yields false.
      return obj is ICompuMethodFormula && this.Equals(obj as ICompuMethodFormula);
    }

    public override int GetHashCode()
    {
      // This stays consistent with Equals, since both depend only on Id.
      return Id.GetHashCode();
    }

    public override string ToString()
    {
      return Expression;
    }
  }
}
