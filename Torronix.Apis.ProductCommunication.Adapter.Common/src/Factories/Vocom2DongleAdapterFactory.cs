using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.UnlockMechanism;
using Torronix.Apis.ProductCommunication.Adapter.Common.Unlock;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Factories
{
    /// <summary>
    /// Factory for creating a vocom2 dongle adapter
    /// </summary>
    public class Vocom2DongleAdapterFactory : IAdapterFactory
    {
        /// <summary>
        /// MetaData for the device being connected to.
        /// </summary>
        private readonly Vocom2DongleDeviceMetadata deviceMetadata;

        /// <summary>
        /// Unlock mechanism used for VOCOM2 communication interface
        /// </summary>
        private readonly IDeviceUnlock deviceUnlock;

        /// <summary>
        /// Class constructor for creating a Vocom2DongleAdapterFactory
        /// </summary>
        /// <param name="deviceMetadata">Information about Vocom2Dongle</param>
        public Vocom2DongleAdapterFactory(Vocom2DongleDeviceMetadata deviceMetadata)
        {
            this.deviceMetadata = deviceMetadata;

            // Seed-and-key is used only when it is requested; every other authentication method
            // falls back to basic unlock.
            if (deviceMetadata.AuthenticationMethod == AuthenticationMethod.SeedAndKey)
            {
                // Both unlock kinds wrap a device reached through the metadata IP address. The
                // unlock object is created once and shared by every adapter this factory creates.
                deviceUnlock = new Vocom2SeedAndKeyUnlock(new Vocom2DeviceWrapper(deviceMetadata.IpAddress));
            }
            else
            {
                deviceUnlock = new Vocom2BasicUnlock(new Vocom2DeviceWrapper(deviceMetadata.IpAddress));
            }
        }

        /// <inheritdoc />
        public ICommunicationInterfaceAdapter CreateCommunicationInterfaceAdapter()
        {
            return new Vocom2DongleCommunicationInterfaceAdapter(deviceMetadata, deviceUnlock);
        }
    }
}
