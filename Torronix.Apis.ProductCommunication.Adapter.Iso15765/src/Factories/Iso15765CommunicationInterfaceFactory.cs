/*
 * Builds ISO 15765 connection adapters, with or without explicit link settings. The three-argument
 * constructor stores the CAN id, speed and channel and sets useCustomSettings.
 * CreateConnectionAdapter then hands those values to Iso15765ConnectionAdapter. The parameterless
 * constructor leaves the flag false, so the adapter is created from only the interface adapter and
 * log.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Factories
{
    using Common;
    using Common.Factories;
    using Common.Interfaces;
    using Torronix.Apis.Logging;

    internal class Iso15765CommunicationInterfaceFactory : CommunicationInterfaceFactory
    {
        private readonly CanId canId;
        private readonly uint speed;
        private readonly int channel;
        /// <summary>
        /// This flag is true only after the three-argument constructor, so a default-built factory
        /// never forwards the zero-valued fields.
        /// </summary>
        private readonly bool useCustomSettings;

        public Iso15765CommunicationInterfaceFactory(CanId canId, uint speed, int channel)
        {
            this.canId = canId;
            this.speed = speed;
            this.channel = channel;
            this.useCustomSettings = true;
        }

        public Iso15765CommunicationInterfaceFactory()
        {
        }

        public override IConnectionAdapter CreateConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log)
        {
            // The CanId is cast to the ApciPlus TorronixCanIdMask type because that is what the
            // connection adapter's constructor takes.
            return this.useCustomSettings
                   ? new Iso15765ConnectionAdapter(communicationInterfaceAdapter, log, (ApciPlus.Tea2Plus.TorronixCanIdMask)this.canId, this.speed, this.channel)
                   : new Iso15765ConnectionAdapter(communicationInterfaceAdapter, log);
        }
    }
}
