/*
 * Sends the request for current powertrain diagnostic data and confirms a positive reply. Both
 * Request overloads pass null timing to ServiceBase, since no overload accepts timing parameters,
 * and the second adds a callback run before the request goes out. Decoding the reply is left to
 * the ConfirmParams constructor, which gets the buffer and its valid length.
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
    internal class RequestCurrentPowertrainDiagnosticData : ServiceBase<RequestCurrentPowertrainDiagnosticData>, IRequestCurrentPowertrainDiagnosticData
    {
        /// <summary>
        /// 0x41 is 0x01 plus 0x40, the positive response offset.
        /// </summary>
        public RequestCurrentPowertrainDiagnosticData(ICoordinator coordinator)
            : base(coordinator, 0x01, 0x41)
        { }


        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestCurrentPowertrainDiagnosticData.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestCurrentPowertrainDiagnosticData.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Only the positive reply is turned into a confirmation here. Negative and failed replies
        /// are handled by ServiceBase, which this class does not override for them.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestCurrentPowertrainDiagnosticData.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
