/*
 * Sends the request for powertrain freeze frame data and confirms a positive reply. Neither
 * Request overload takes timing parameters, so ServiceBase always gets null timing, and the second
 * overload adds a callback run before sending. The ConfirmParams constructor parses the reply from
 * the raw buffer and its length.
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
    internal class RequestPowertrainFreezeFrameData : ServiceBase<RequestPowertrainFreezeFrameData>, IRequestPowertrainFreezeFrameData
    {
        /// <summary>
        /// 0x42 is 0x02 plus 0x40, the positive response offset.
        /// </summary>
        public RequestPowertrainFreezeFrameData(ICoordinator coordinator)
            : base(coordinator, 0x02, 0x42)
        { }


        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestPowertrainFreezeFrameData.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestPowertrainFreezeFrameData.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Builds the confirmation only for a positive reply. Other replies stay with ServiceBase,
        /// which this class does not override for them.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestPowertrainFreezeFrameData.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
