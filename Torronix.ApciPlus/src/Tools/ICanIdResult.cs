/*
 * A CAN identifier as a uint and as hex text.
 */
namespace Torronix.ApciPlus.Tools
{
    public interface ICanIdResult
    {
        uint CanId { get; }

        string AsHex { get; }
    }
}
