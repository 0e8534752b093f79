/*
 * Holds fixed Tea2Plus addresses: broadcast and tester addresses for CAN and DoIP, and CAN
 * identifier bases for the external and internal bus.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    public static class BroadcastAddresses
    {
        public const ushort Can = 0xFF;
        public const ushort Doip = 0xEFFF;
    }

    public static class TesterAddresses
    {
        public const ushort Can = 0xF2;
        public const ushort Doip = 0x0EF2;
    }

    public enum TorronixCanIdMask
    {
        ExternalBus = 0x18DA0000,
        InternalBus = 0x1F400000
    }
}
