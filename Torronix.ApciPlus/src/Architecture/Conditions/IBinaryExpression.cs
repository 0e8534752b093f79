/*
 * Describes a binary expression node as two operand subtrees joined by one operator.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IBinaryExpression : IBaseExpression
    {
        IBaseExpression Operand1 { get; }

        IBaseExpression Operand2 { get; }

        BinaryOperator Op { get; }
    }
}
