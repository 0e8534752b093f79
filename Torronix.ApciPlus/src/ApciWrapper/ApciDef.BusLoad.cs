namespace Torronix.ApciPlus.ApciWrapper
{
    public static partial class ApciDef
    {
        /// <summary>
        /// Slots of the bus load statistics a port keeps: messages with a checksum error, and the
        /// total over all messages, which is the last slot.
        /// </summary>
        public enum eTotalBusLoad
        {
            CHECKSUM_ERROR,
            ALL_PDUS
        }
    }
}
