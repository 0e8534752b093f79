/*
 * A memory location made of a memory identifier, an area id and a 32-bit address.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface IMemoryAddress
    {
        byte MemoryIdentifier { get; }
        byte AreaId { get; }
        uint Address { get; }
    }
}
