/*
 * Sends the request for emission-related diagnostic trouble codes and confirms a positive reply.
 * No overload takes timing parameters, so ServiceBase always receives null timing, and the second
 * overload only adds a callback run before sending. The ConfirmParams constructor does the
 * parsing, using the raw buffer and the count of valid bytes.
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
    internal class RequestEmissionRelatedDiagnosticTroubleCodes : ServiceBase<RequestEmissionRelatedDiagnosticTroubleCodes>, IRequestEmissionRelatedDiagnosticTroubleCodes
    {
        /// <summary>
        /// 0x43 is 0x03 plus 0x40, the positive response offset for this service.
        /// </summary>
        public RequestEmissionRelatedDiagnosticTroubleCodes(ICoordinator coordinator)
            : base(coordinator, 0x03, 0x43)
        { }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodes.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodes.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }
        /// <summary>
        /// Called only for a positive reply. Other replies and network failures remain with
        /// ServiceBase, since only this hook is overridden.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestEmissionRelatedDiagnosticTroubleCodes.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
