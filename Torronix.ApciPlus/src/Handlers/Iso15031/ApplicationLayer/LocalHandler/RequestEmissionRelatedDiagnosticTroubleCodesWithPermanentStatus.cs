/*
 * Sends the request for emission-related trouble codes with permanent status, and confirms a
 * positive reply. No Request overload takes timing parameters, so null timing always goes to
 * ServiceBase, and the second overload adds only a pre-send callback. The reply is decoded by the
 * ConfirmParams constructor from the raw buffer and its valid length.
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
    internal class RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus : ServiceBase<RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus>, IRequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus
    {
        /// <summary>
        /// 0x4A is 0x0A plus 0x40, the offset between request and positive response identifiers.
        /// </summary>
        public RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus(ICoordinator coordinator)
            : base(coordinator, 0x0A, 0x4A)
        { }


        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }
        /// <summary>
        /// Only this positive-reply hook is overridden. Failed network results and negative replies
        /// are handled by ServiceBase, and the confirmation is built from the buffer limited to
        /// length.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
