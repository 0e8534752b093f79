/*
 * Decodes the stop lamp from bits 5 and 4 of each byte; data[0] of 0x10 gives 1, so the lamp is
 * Active.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class StopLamp : J1939Lamp
    {
        public StopLamp(byte[] data)
        {
            Active = (data[0] >> 4 & 3) == 1;
            FlashStatus = GetFlashStatus(data[1] >> 4 & 3);
        }
    }
}
