namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Answer of the J1939 online metadata service.
    /// </summary>
    public interface IJ1939Response
    {
    }
}
