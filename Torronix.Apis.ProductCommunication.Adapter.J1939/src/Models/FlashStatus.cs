namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Flash state of a warning lamp as SAE J1939-73 codes it in two bits: 00 slow flash, 01 fast
    /// flash, 11 no flash.
    /// </summary>
    public enum FlashStatus
    {
        Slow = 0,
        Fast = 1,
        Off = 3
    }
}
