/*
 * Plugs J1587 into the shared CommunicationInterfaceFactory by overriding only the connection
 * step, so each connection adapter it creates is a J1587ConnectionAdapter built from the given
 * interface adapter and log.
 */
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Factories
{
    internal class J1587CommunicationInterfaceFactory : CommunicationInterfaceFactory
    {
        public override IConnectionAdapter CreateConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log)
        {
            return new J1587ConnectionAdapter(communicationInterfaceAdapter, log);
        }
    }
}
