/*
 * Describes a literal leaf node that holds a value and an IsHex flag.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IPrimitiveExpression : IBaseExpression
    {
        object Value { get; }

        bool IsHex { get; }
    }
}
