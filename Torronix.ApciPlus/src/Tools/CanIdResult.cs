/*
 * A CAN identifier base on which nodes answered an architecture request.
 */
namespace Torronix.ApciPlus.Tools
{
    public class CanIdResult : ICanIdResult
    {
        public CanIdResult(uint canId)
        {
            CanId = canId;
        }

        public uint CanId { get; }

        public string AsHex => CanId.ToString("X8");

        public override string ToString()
        {
            return AsHex;
        }
    }
}
