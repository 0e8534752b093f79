/*
 * Holds an enumeration's name as caption text together with its numeric caption reference.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public interface IEnumName
    {
        string Caption { get; }
        uint CaptionRef { get; }
    }
}
