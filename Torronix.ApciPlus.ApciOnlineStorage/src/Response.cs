/*
 * Mutable response implementation that exposes its raw bytes through an auto-property.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public class Response : IResponse
    {
        public byte[] Bytes { get; set; }
    }
}
