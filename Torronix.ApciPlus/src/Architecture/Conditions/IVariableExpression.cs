/*
 * Describes an expression leaf that names a variable by string.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    internal interface IVariableExpression : IBaseExpression
    {
        string Variable { get; }
    }
}
