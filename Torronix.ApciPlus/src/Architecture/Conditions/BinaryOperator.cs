/*
 * Lists the binary operators an expression node can carry: arithmetic, bitwise, boolean,
 * comparison and assignment.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public enum BinaryOperator
    {
        Add,
        BitwiseAnd,
        BitwiseOr,
        BooleanAnd,
        BooleanOr,
        Divide,
        GreaterThan,
        GreaterThanOrEqual,
        Equals,
        NotEquals,
        LessThan,
        LessThanOrEqual,
        Modulus,
        Multiply,
        Subtract,
        Assignment
    }
}
