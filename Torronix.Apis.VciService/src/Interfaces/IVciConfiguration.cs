using System.Threading.Tasks;

namespace Torronix.Apis.VciService.Interfaces
{
    /// <summary>
    /// Writes configuration such as the device name to a device; the returned bool reports success.
    /// </summary>
    public interface IVciConfiguration
    {
        /// <summary>
        /// Give a device a new name.
        /// </summary>
        /// <param name="ip">The IP the device is exposed on.</param>
        /// <param name="deviceName">Name to set</param>
        Task<bool> SetConfiguration(string ip, string deviceName);
    }
}
