namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    /// <summary>
    /// Description of one communication interface device, as needed to connect to it.
    /// </summary>
    public interface IDeviceMetadata
    {
    }
}
