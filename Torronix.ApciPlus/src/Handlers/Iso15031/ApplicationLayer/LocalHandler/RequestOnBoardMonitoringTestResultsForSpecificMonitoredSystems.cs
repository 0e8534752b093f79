/*
 * Sends the request for on-board monitoring test results of specific monitored systems, and
 * confirms a positive reply. Both overloads pass null timing to ServiceBase, since none accepts
 * timing parameters, and the second adds a callback run before sending. Parsing of the reply
 * belongs to the ConfirmParams constructor, which receives the buffer and the count of valid
 * bytes.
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
    internal class RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems : ServiceBase<RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems>, IRequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems
    {
        /// <summary>
        /// 0x46 is 0x06 plus 0x40, the positive response offset for this service.
        /// </summary>
        public RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems(ICoordinator coordinator)
            : base(coordinator, 0x06, 0x46)
        { }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems.RequestParams request)
        {
            base.Request(request, null, null);
        }

        public void Request(Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }
        /// <summary>
        /// Reached only for a positive reply. All other reply handling is left in ServiceBase, and
        /// the confirmation reads only the first length bytes of messageData.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer.RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
