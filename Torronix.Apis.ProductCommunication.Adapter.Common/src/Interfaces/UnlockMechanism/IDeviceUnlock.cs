namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.UnlockMechanism
{
    /// <summary>
    /// An unlock mechanism of a device
    /// </summary>
    public interface IDeviceUnlock
    {
        /// <summary>
        /// Unlocks the device
        /// </summary>
        /// <exception cref="Exceptions.UnlockDeviceException">The device refused to unlock</exception>
        void Unlock();
    }
}
