/*
 * Decodes the protect lamp from the lowest two bits of each byte; only a pair value of 1 means
 * Active.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class ProtectLamp : J1939Lamp
    {
        public ProtectLamp(byte[] data)
        {
            Active = (data[0] & 3) == 1;
            FlashStatus = GetFlashStatus(data[1] & 3);
        }
    }
}
