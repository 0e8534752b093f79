/*
 * Provides the communication control service. The Request overloads forward the request parameters
 * to the shared service base, and the only reply handling here builds the positive confirmation.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Application layer CommunicationControl service
    /// </summary>
    internal class CommunicationControl :Torronix.ApciPlus.Handlers.ApplicationLayerBase.ServiceBase<CommunicationControl>, ICommunicationControl
    {
        /// <summary>
        /// The two constants given to the base, 0x28 and 0x68, follow the same pattern as 0x14 and
        /// 0x54 in ClearDiagnosticInformation: the second is the first plus 0x40.
        /// </summary>
        public CommunicationControl(ICoordinator coordinator)
            : base(coordinator, 0x28, 0x68)
        {

        }
        
        //----------------
        // Network service indication

        internal override BaseConfirmParams HandlePositiveIndication(
                MessageType messageType,                        // indicates extended addressing or mixed addressing
                AI ai,                                          // diagnostic instance
                byte[] messageData,                             // payload from link layer
                uint length,                                    // length of payload
                Result result,                                  // network result status
                uint timestamp)
        {
            // Unlike ClearDiagnosticInformation, this passes the reply bytes and their length to
            // ConfirmParams, so the confirmation carries data from the reply. messageType, result
            // and timestamp go unused here.
            return new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl.ConfirmParams(ai, messageData, (int) length);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl.RequestParams request, TimingParameters tp)
        {
            base.Request(request, tp);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl.RequestParams request)
        {
            // The nullable cast picks the base overload that takes timing parameters, with none
            // given.
            base.Request(request, (TimingParameters?)null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.CommunicationControl.RequestParams request, System.Action beforeSendingRequest)
        {
            // Forwards the callback with no timing parameters, the same way as the
            // ClearDiagnosticInformation overload.
            base.Request(request, null, beforeSendingRequest);
        }
    }
}
