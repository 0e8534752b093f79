/*
 * Sends the vehicle information request and confirms a positive reply. Both Request overloads go
 * to ServiceBase with null timing, because no overload accepts timing parameters, and the second
 * adds a callback run before sending. Decoding the reply is left to the ConfirmParams constructor,
 * which gets the buffer and its valid length.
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
    internal class RequestVehicleInformation : ServiceBase<RequestVehicleInformation>, IRequestVehicleInformation
    {
        /// <summary>
        /// 0x49 is 0x09 plus 0x40, the positive response offset.
        /// </summary>
        public RequestVehicleInformation(ICoordinator coordinator)
            : base(coordinator, 0x09, 0x49)
        { }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestVehicleInformation.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestVehicleInformation.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }
        /// <summary>
        /// Only the positive reply is handled here. Negative replies and failed network results
        /// stay with ServiceBase.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestVehicleInformation.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
