/*
 * Contract that holds a response's raw content as a settable byte array.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public interface IResponse
    {
        byte[] Bytes { get; set; }
    }
}
