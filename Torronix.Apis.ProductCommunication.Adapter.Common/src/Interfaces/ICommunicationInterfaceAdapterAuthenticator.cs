/*
 * Two-step lifecycle for a communication interface: authenticate asynchronously with the given log
 * and gateway, then release it when finished, which per its documentation clears logs and removes
 * a certificate.
 */
using System.Threading.Tasks;
using Torronix.Apis.Logging;
using Torronix.Apis.ServicesGateway;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces
{
    internal interface ICommunicationInterfaceAdapterAuthenticator
    {
        /// <summary>
        /// Authenticates communication interface.
        /// </summary>
        Task AuthenticateCommunicationInterface(ILog log, IPingAccessGateway pingAccessGateway);

        /// <summary>
        /// Release communication interface. E.g. clear all logs and remove certificate from store.
        /// </summary>
        void ReleaseCommunicationInterface();
    }
}
