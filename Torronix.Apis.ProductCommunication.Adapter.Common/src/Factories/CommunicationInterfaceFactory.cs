using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.UnlockMechanism;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Factories
{
    /// <summary>
    /// Abstract factory for communication interface used to connect a device to a computer
    /// </summary>
    internal abstract class CommunicationInterfaceFactory : ICommunicationInterfaceFactory
    {
        /// <summary>
        /// class factory for creating an communication-interface that could interface with vehicle-adapter
        /// </summary>
        /// <param name="communicationInterfaceAdapter"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public abstract IConnectionAdapter CreateConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log);
    }
}
