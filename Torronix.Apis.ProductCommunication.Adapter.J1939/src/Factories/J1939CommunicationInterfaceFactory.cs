/*
 * Supplies J1939 connection adapters. The bus speed and channel fixed at construction go into each
 * new J1939ConnectionAdapter, together with the interface adapter and log given on each call.
 */
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Factories
{
    internal class J1939CommunicationInterfaceFactory : CommunicationInterfaceFactory
    {
        /// <summary>
        /// Both values are stored without checks and reused unchanged for every adapter this
        /// factory creates.
        /// </summary>
        private readonly uint speed;
        private readonly int channel;
        public J1939CommunicationInterfaceFactory(uint speed,int channel)
        {
            this.speed = speed;
            this.channel = channel;
        }

        public override IConnectionAdapter CreateConnectionAdapter(
            ICommunicationInterfaceAdapter communicationInterfaceAdapter,
            ILog log)
        {
            return new J1939ConnectionAdapter(communicationInterfaceAdapter, log, speed, channel);
        }
    }
}
