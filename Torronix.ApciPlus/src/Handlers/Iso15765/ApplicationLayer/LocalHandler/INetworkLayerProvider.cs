/*
 * Supplies the network-layer services a coordinator builds on: sending a request, the errors
 * cleared as a side effect, a lock object and two logging semaphores, one for functional traffic
 * and one for requests. The lower-case syncObject is a different member from SyncObject in the
 * IReservable interfaces, so a class implementing both must supply both properties.
 */
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal interface INetworkLayerProvider
    {
        void SendRequest(MessageType messageType, Torronix.ApciPlus.Utilities.AI ai, byte[] messageData, uint length);

        /// <summary>
        /// Returns an object from which one can std::read the errors which were cleared by attaching to any service in physical mode
        /// Mandatory at IEcu level
        /// Only implemented, but not used, at IIso15765Session and ICoordiantor level.
        /// Should not be used at ISchedulable level.
        /// </summary>
        IReadErrorable ReadErrorable { get; }

        /// <summary>
        /// Get the object which is used for synchronization within the network layer
        /// </summary>
        object syncObject { get; }

        /// Synchronizes functional messages which arrive so a 
        /// TesterPresent answering diagnosticSessionControl  
        /// does not disturb anything.
        /// All functional requests are waited for here, and the answers canceled.  
        /// (We do this differently, so only functionals which are started at network
        /// clock time are cancelled.)
        LoggingSemaphore FunctionalSynchronization { get; }
        /// <summary>
        /// Companion semaphore to FunctionalSynchronization, likewise a LoggingSemaphore, for
        /// request traffic.
        /// </summary>
        LoggingSemaphore RequestSynchronization { get; }
    }
}
