/*
 * Sends write-by-identifier requests and builds the confirmation for a positive reply. The three
 * Request overloads choose between explicit timing parameters, no timing parameters, or a
 * callback, and all defer to ServiceBase. The reply is parsed by the ConfirmParams constructor,
 * which receives the raw buffer and the count of valid bytes.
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
    internal class WriteDataByIdentifier : ServiceBase<WriteDataByIdentifier>, IWriteDataByIdentifier
    {
        /// <summary>
        /// 0x6E is 0x2E plus 0x40, the positive response offset.
        /// </summary>
        public WriteDataByIdentifier(ICoordinator coordinator)
			: base(coordinator, 0x2E, 0x6E)
		{}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier.RequestParams request, TimingParameters tp)
		{
			base.Request(request, tp);
		}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier.RequestParams request)
		{
			base.Request(request, null);
		}

		public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier.RequestParams request, Action beforeSendingRequest)
		{
			base.Request(request, null, beforeSendingRequest);
		}

        /// <summary>
        /// Only the positive reply is handled here. The network result check and the other reply
        /// cases are not overridden, so they stay with ServiceBase.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.WriteDataByIdentifier.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
