/*
 * Defines the disposable coordinator that hands out RequestHandler objects for message requests.
 * It holds the timing, tester-present and flow-control settings shared by all its sessions, and
 * closes handlers per target or all at once. The two GetRequestHandler overloads differ only in
 * whether a failure comes back through an out exception. The coordinator also receives
 * confirmations and indications for diagnostic session control and ECU reset. As an
 * INetworkLayerProvider, it sends requests and offers the synchronization semaphores.
 */
using System;

using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using Torronix.ApciPlus.Error;
    /// <summary>
    /// A Physical coordinator will maintain three request handlers.
    /// 
    /// (A functional coordinator will maintain only one request handler)
    /// 
    /// </summary>
    internal interface ICoordinator : System.IDisposable, INetworkLayerProvider
    {
        /// <param name="blockNewRequests"> If there currently exist an allocated RequHandler, return error </param>
        /// 
        RequestHandler GetRequestHandler(MessageRequest request, IReceiver receiver, bool blockNewRequests);

        /// <summary>
        /// Request a request handler for transmission.
        /// 
        /// (In Common Service layer, check if an exception occured, and relay that)
        /// 
        /// </summary>
        /// <param name="blockNewRequests"> If there currently exist an allocated RequHandler, return error
        /// 
        RequestHandler GetRequestHandler(MessageRequest request, IReceiver receiver, out System.Exception exception, bool blockNewRequests);

        /// <summary>
        /// Default timing values used in all sessions in the physical and the functional command
        /// </summary>
        TimingParameters DefaultTiming { get; set; }

        /// <summary>
        /// Switch for automatic tester-present handling, one of the settings held once here for
        /// every session.
        /// </summary>
        bool AutomaticallyHandleTesterPresent { get; set; }

        /// <summary>
        /// Current setting of how to control flow control.
        /// </summary>
        bool AutomaticFlowControl { get; set; }

        /// <summary>
        /// Current bitmask of max simultaneous touches.
        /// </summary>
        ushort SimultaneousPhysicalRequestsMax { get; set; }

        /// <summary>
        /// Close all request handlers.
        /// </summary>
        void CloseAllSessionHandlers();

        /// <summary>
        /// Close physical request handlers.
        /// </summary>
        void ClosePhysicalSessionHandler(SessionTarget target);
        /// <summary>
        /// Confirmation for a diagnostic session control exchange. It carries the message type, the
        /// AI value, the session type and whether a positive answer was suppressed.
        /// </summary>
        void DiagnosticSessionControlConfirm(MessageType messageType, Utilities.AI ai, SessionType sessionType, bool suppressPositiveAnswer);
        /// <summary>
        /// Indication counterpart, raised from a physical request, with the same four arguments as
        /// the confirmation above.
        /// </summary>
        void DiagnosticSessionControlIndicationFromPhysicalRequest(MessageType messageType, Utilities.AI ai, SessionType sessionType, bool suppressPositiveAnswer);
        /// <summary>
        /// ECU reset confirmation carries only the message type and AI, with no subfunction and no
        /// suppress flag.
        /// </summary>
        void EcuResetConfirm(MessageType messageType, Utilities.AI ai);

        /// <summary>
        /// Used to get PhysicalSessionRunning, ie when commmunication is going on.
        /// </summary> 
        IDiagnosticServices AppLayer
        {
            // No setter is declared, so callers can read the diagnostic services object but cannot
            // replace it.
            get;
        }
    }
}
