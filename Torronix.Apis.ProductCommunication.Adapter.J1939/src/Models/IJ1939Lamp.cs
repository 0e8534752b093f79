namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// One of the four warning lamps a DM1 style message reports.
    /// </summary>
    public interface IJ1939Lamp
    {
        bool Active { get; }
    }
}
