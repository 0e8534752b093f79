namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// The lamp states carried in the first two bytes of a DTC message.
    /// </summary>
    public interface IJ1939Lamps
    {
    }
}
