/*
 * Sends the request for emission-related trouble codes detected during the current or last
 * completed driving cycle, and confirms a positive reply. Both Request overloads forward to
 * ServiceBase with null timing, because no overload accepts timing parameters, and the second one
 * adds a callback to run just before sending. The matching ConfirmParams constructor parses the
 * reply from the buffer and its length.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15031.ApplicationLayer.LocalHandler
{
    internal class RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle : ServiceBase<RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle>, IRequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle
    {
        /// <summary>
        /// 0x47 is 0x07 plus 0x40, the positive response offset.
        /// </summary>
        public RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle(ICoordinator coordinator)
            : base(coordinator, 0x07, 0x47)
        { }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }
        /// <summary>
        /// Builds the confirmation for a positive reply only. Length is passed so that bytes past
        /// the valid data in messageData are not read as part of the reply, and every other reply
        /// case is left to ServiceBase.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
