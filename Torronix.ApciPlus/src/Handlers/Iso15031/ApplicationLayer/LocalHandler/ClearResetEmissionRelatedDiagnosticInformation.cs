/*
 * Sends the emission-related request that clears or resets stored diagnostic information, and
 * confirms a positive reply. Neither Request overload takes timing parameters, so null timing is
 * always passed to ServiceBase, and the second overload adds only a callback run before sending.
 * The reply is parsed by the ConfirmParams constructor from the raw buffer and length.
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
    internal class ClearResetEmissionRelatedDiagnosticInformation : ServiceBase<ClearResetEmissionRelatedDiagnosticInformation>, IClearResetEmissionRelatedDiagnosticInformation
    {
        /// <summary>
        /// 0x44 is 0x04 plus 0x40, the positive response offset for this service.
        /// </summary>
        public ClearResetEmissionRelatedDiagnosticInformation(ICoordinator coordinator)
            : base(coordinator, 0x04, 0x44)
        { }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.ClearResetEmissionRelatedDiagnosticInformation.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.ClearResetEmissionRelatedDiagnosticInformation.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Builds the confirmation only for a positive reply. All other reply handling is not
        /// overridden and stays in ServiceBase.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.ClearResetEmissionRelatedDiagnosticInformation.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
