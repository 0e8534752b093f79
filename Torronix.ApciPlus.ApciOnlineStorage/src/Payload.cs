/*
 * Mutable payload implementation that exposes its raw bytes through an auto-property.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public class Payload : IPayload
    {
        public byte[] Bytes { get; set; }
    }
}
