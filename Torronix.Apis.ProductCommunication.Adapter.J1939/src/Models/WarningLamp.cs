/*
 * Decodes the amber warning lamp from bits 3 and 2 of each byte; data[0] of 0x0C gives 3, so the
 * lamp is not Active.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class WarningLamp : J1939Lamp
    {
        public WarningLamp(byte[] data)
        {
            Active = (data[0] >> 2 & 3) == 1;
            FlashStatus = GetFlashStatus(data[1] >> 2 & 3);
        }
    }
}
