/*
 * Describes one enumeration value: its raw ulong value, identifier, default caption and caption
 * id.
 */
namespace Torronix.ApciPlus.Architecture.ValueRecord
{
    public interface IEnumValueData
    {        
        string DefaultCaption { get; }
        uint CaptionId { get; }        
        ulong Value { get; }
     string Identifier { get; }
    }
}
