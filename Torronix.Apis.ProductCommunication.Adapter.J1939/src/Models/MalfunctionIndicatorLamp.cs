/*
 * Decodes the malfunction indicator lamp from the top two bits of each byte; data[0] of 0x40 gives
 * 1, so the lamp is Active.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    internal class MalfunctionIndicatorLamp : J1939Lamp
    {
        public MalfunctionIndicatorLamp(byte[] data)
        {
            Active = (data[0] >> 6 & 3) == 1;
            FlashStatus = GetFlashStatus(data[1] >> 6 & 3);
        }
    }
}
