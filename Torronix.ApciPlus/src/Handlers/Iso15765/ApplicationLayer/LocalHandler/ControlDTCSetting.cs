/*
 * Sends the fault-code setting control service and turns each positive response into a
 * ConfirmParams built from the raw bytes. Building the request, handling negative responses and
 * timeouts are left to ServiceBase. The overloads here only choose which timing and callback reach
 * the base Request.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ControlDTCSetting;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Handles the request for Iso ControlDTCSetting.
    /// </summary>
    /// <seealso cref="Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.IControlDTCSetting" />
    internal class ControlDTCSetting : ServiceBase<ControlDTCSetting>, IControlDTCSetting
    {
        /// <summary>
        /// 0x85 is the request service byte and 0xC5 the positive-response byte, which is the
        /// request byte plus 0x40 as ISO 14229 defines.
        /// </summary>
        public ControlDTCSetting(ICoordinator coordinator) : base(coordinator, 0x85, 0xC5)
        {
        }

        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            // The whole message and its received length go to ConfirmParams, so the response
            // fields are decoded there.
            return new ConfirmParams(ai, messageData, (int)length);
        }

        public new void Request(RequestParams request, TimingParameters tp)
        {
            base.Request(request, tp);
        }

        public new void Request(RequestParams request)
        {
            // The cast selects the base Request overload that takes nullable timing, and no timing
            // is passed.
            base.Request(request, (TimingParameters?)null);
        }

        public new void Request(RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, (TimingParameters?)null, beforeSendingRequest);
        }
    }
}
