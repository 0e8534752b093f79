namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.UnlockMechanism
{
    /// <summary>
    /// A device request
    /// </summary>
    public interface IDeviceRequest
    {
        /// <summary>
        /// Send request
        /// </summary>
        /// <param name="body">Serialized content for the the request</param>
        /// <returns>Serialized answer from the device</returns>
        string SendRequest(string body);
    }
}
