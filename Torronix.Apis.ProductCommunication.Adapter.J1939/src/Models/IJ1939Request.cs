namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Request sent to the J1939 online metadata service.
    /// </summary>
    public interface IJ1939Request
    {
        byte[] Bytes { get; }
    }
}
