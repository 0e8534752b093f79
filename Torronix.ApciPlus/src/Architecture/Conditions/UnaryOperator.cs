/*
 * Lists the unary operators an expression node can carry, including the prefix and postfix
 * increment and decrement forms and New.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public enum UnaryOperator
    {
        BitwiseComplement,
        BooleanNot,
        UnaryPlus,
        UnaryMinus,
        PreIncrement,
        PostIncrement,
        PreDecrement,
        PostDecrement,
        New
    }
}
