/*
 * Marks whether an expression node carries parentheses; the binary, unary and primitive node
 * interfaces extend it.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IBaseExpression
    {
        bool HasParentheses { get; }
    }
}
