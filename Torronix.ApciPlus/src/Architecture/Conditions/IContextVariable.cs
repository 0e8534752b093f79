/*
 * Describes a named variable with a declared type and a settable value.
 */
namespace Torronix.ApciPlus.Architecture.Conditions
{
    public interface IContextVariable
    {
        string Name { get; }

        System.Type Type { get; }

        object Value { get; set; }
    }
}
