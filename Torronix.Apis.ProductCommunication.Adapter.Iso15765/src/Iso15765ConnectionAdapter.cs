/*
 * Opens an ISO 15765 transport connection on a communication interface and returns it wrapped in a
 * connection carrier. It always starts from the interface's default settings for that protocol.
 * When built with the four-argument constructor, it replaces the bus speed and channel before
 * connecting. The CAN identifier mask is applied only after the connection exists, because the
 * mask call is given the open connection.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Tea2Plus;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// ISO15765-2 connection adapter 
    /// 
    /// Used for accessing HSCAN, MSCAN and other CAN networks through
    /// ISO15765 protocol
    /// </summary>
    internal sealed class Iso15765ConnectionAdapter : ConnectionAdapter
    {
        /// <summary>
        /// Set only by the four-argument constructor and read only when useCustomSettings is true.
        /// </summary>
        private readonly TorronixCanIdMask canId;
        private readonly uint speed;
        private readonly int channel;
        /// <summary>
        /// The two-argument constructor leaves this false, so canId, speed and channel are then
        /// never used.
        /// </summary>
        private readonly bool useCustomSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765ConnectionAdapter"/> class.
        /// </summary>
        /// <param name="communicationInterfaceAdapter">The used communication interface</param>
        /// <param name="log">The used logger</param>
        /// <param name="canId">CAN id to listen/transmit to</param>
        /// <param name="speed">Speed in kbps</param>
        /// <param name="channel">channel</param> 
        public Iso15765ConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter,
            ILog log, TorronixCanIdMask canId, uint speed, int channel)
            : base(communicationInterfaceAdapter, log)
        {
            this.canId = canId;
            this.speed = speed;
            this.channel = channel;
            this.useCustomSettings = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765ConnectionAdapter"/> class.
        /// </summary>
        /// <param name="communicationInterfaceAdapter">The used communication interface</param>
        /// <param name="log">The used logger</param>
        public Iso15765ConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log)
            : base(communicationInterfaceAdapter, log)
        {
        }

        /// <summary>
        /// Connects to the adapter using the ISO15765 protocol
        /// </summary>
        /// <returns>
        /// The connection carrier holding the new connection
        /// </returns>
        protected override IConnectionCarrier CreateConnectionCarrier(IAdapter apciAdapter, IAdapterSettings adapterSettings)
        {
            // The incoming adapterSettings value is replaced below by the interface defaults, so
            // only speed and channel from this adapter can differ from them.
            log.Trace("Entering");

            // Use default communication speed if custom speed hasn't been specified
            adapterSettings = apciAdapter.GetDefaultAdapterSettings(Iso15765NetworkLayer.Protocol);
            // These values are applied after the defaults are fetched so that they take
            // precedence. For example, speed 500 and channel 1 replace the default bus speed and
            // channel, and every other default stays.
            if (useCustomSettings)
            {
                adapterSettings.BusSpeed = speed;
                adapterSettings.Channel = channel;
            }

            log.Debug($"Connect to adapter using Protocol={Iso15765NetworkLayer.Protocol}, BusSpeed={adapterSettings?.BusSpeed}, Channel={adapterSettings?.Channel}");

            // Create new connection carrier
            IConnectionCarrier carrier = new ConnectionCarrier { Connection = apciAdapter.Connect(Iso15765NetworkLayer.Protocol, adapterSettings) };
            log.Trace("Successfully connected to adapter.");

            // If custom settings has been specified, set CAN id mask
            if (useCustomSettings)
            {
                // Set CAN mask based on parameter
                Connector.SetTorronixCanIdMask(this.canId, carrier.Connection);
                // This is reached only after Connect has returned and the mask call on that
                // connection has completed.
                log.Debug($"Set CANId to {this.canId}");
            }

            // Return newly created connection carrier
            log.Trace("Leaving");
            // The carrier holds the open connection, with the custom mask already applied when
            // custom settings were used.
            return carrier;
        }
    }
}
