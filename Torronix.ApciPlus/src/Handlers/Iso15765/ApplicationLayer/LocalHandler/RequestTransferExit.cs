/*
 * Handles the request transfer exit service (0x37), which ends a download or upload. The requests go through ServiceBase, and a positive response is parsed by the
 * service's ConfirmParams.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Binds request transfer exit to ServiceBase: requests carry 0x37, and a response starting
    /// 0x77 (0x37 + 0x40) counts as positive.
    /// </summary>
    internal class RequestTransferExit : ServiceBase<RequestTransferExit>, IRequestTransferExit
    {
        public RequestTransferExit(ICoordinator coordinator)
            : base(coordinator, 0x37, 0x77)
        {
        }

        /// <summary>
        /// Sends with no timing parameters and no callback before sending.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit.RequestParams request)
        {
            base.Request(request, null, null);
        }

        /// <summary>
        /// The callback is handed to the base request, which gets null timing parameters.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            // Data is the response without its first byte, the response service identifier: with
            // length 4 and message data 77 01 02 03, Data becomes 01 02 03.
            var confirmParams = new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestTransferExit.ConfirmParams(ai)
            {
                Data = new byte[length - 1]
            };
            Array.Copy(messageData, 1, confirmParams.Data, 0, length - 1);
            return confirmParams;
        }
    }
}
