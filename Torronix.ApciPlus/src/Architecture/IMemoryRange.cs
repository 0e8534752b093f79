/*
 * A start address plus a size; Clone returns the range as a new IMemoryRange.
 */
namespace Torronix.ApciPlus.Architecture
{
    public interface IMemoryRange
    {
        IMemoryAddress MemoryAddress { get; }
        uint Size { get; }
        IMemoryRange Clone();
    }
}
