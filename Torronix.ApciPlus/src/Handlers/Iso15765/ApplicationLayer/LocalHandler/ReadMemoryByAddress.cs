/*
 * Handles the ReadMemoryByAddress service with 0x23 as the request identifier and 0x63 as the
 * positive response identifier. All the Request overloads feed into the ServiceBase request path,
 * with optional timing parameters and an optional callback. A positive indication becomes confirm
 * parameters that hold the raw response bytes.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadMemoryByAddress;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    class ReadMemoryByAddress : ServiceBase<ReadMemoryByAddress>, Communication.Iso14229.ApplicationLayer.IReadMemoryByAddress
    {
        /// <summary>
        /// Under ISO 14229 the positive response identifier is the request identifier plus 0x40, so
        /// 0x23 gives 0x63.
        /// </summary>
        public ReadMemoryByAddress(ICoordinator coordinator) : base(coordinator, 0x23, 0x63) { }

        public void Request(RequestParams request, TimingParameters tp) {
            base.Request(request, tp);
        }

        public void Request(RequestParams request) {
            base.Request(request, (TimingParameters?)null);
        }

        public void Request(RequestParams request, TimingParameters? timingParameters) {
            Request(request, timingParameters, null);
        }

        public void Request(RequestParams request, Action beforeSendingRequest) {
            Request(request, null, beforeSendingRequest);
        }

        public void Request(RequestParams request, TimingParameters? tp, Action beforeSendingRequest) {
            base.Request(request, tp, beforeSendingRequest);
        }

        /// <summary>
        /// The whole response and its length go to ConfirmParams unparsed, so any decoding of the
        /// returned memory bytes happens there.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp) {
            return new ConfirmParams(ai, messageData, (int)length);
        }
    }
}
