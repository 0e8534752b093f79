/*
 * Sends write-to-memory requests and builds the confirmation when the control unit answers
 * positively. Every Request overload forwards to ServiceBase, passing either the caller's timing,
 * null timing, or a callback to run before sending. The ConfirmParams constructor parses the reply
 * from the buffer and its valid length.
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
    internal class WriteMemoryByAddress : ServiceBase<WriteMemoryByAddress>, IWriteMemoryByAddress
    {
        /// <summary>
        /// 0x7D is 0x3D plus 0x40, the offset between request and positive response identifiers.
        /// </summary>
        public WriteMemoryByAddress(ICoordinator coordinator)
            : base(coordinator, 0x3D, 0x7D)
        { }

        /// <summary>
        /// This overload takes a nullable timing value, so a caller may pass null directly and get
        /// the same call as the one-argument overload.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress.RequestParams request, TimingParameters? timingParameters)
        {
            base.Request(request, timingParameters);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress.RequestParams request)
        {
            base.Request(request, null);
        }
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Only positive replies reach this override. Failed results and the other reply cases are
        /// left to ServiceBase.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteMemoryByAddress.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
