/*
 * Describes a unary expression node as one operand subtree and its operator.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IUnaryExpression : IBaseExpression
    {
        IBaseExpression Operand { get; }

        UnaryOperator Op { get; }
    }
}
