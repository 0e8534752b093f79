namespace Torronix.Apis.ProductCommunication.Adapter.J1939.OnlineStorageClientData
{
    /// <summary>
    /// Client of the J1939 online metadata service.
    /// </summary>
    public interface IJ1939ClientAdapter
    {
    }
}
