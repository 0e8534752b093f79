/*
 * Contract that holds a request's raw content as a settable byte array.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public interface IPayload
    {
        byte[] Bytes { get; set; }
    }
}
