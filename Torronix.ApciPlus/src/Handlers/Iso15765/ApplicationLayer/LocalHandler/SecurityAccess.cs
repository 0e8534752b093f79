/*
 * Handles the security access service (0x27): seed requests and key sends. The requests go through ServiceBase, and a positive response is parsed by the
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
    /// Binds security access to ServiceBase: requests carry 0x27, and a response starting 0x67
    /// (0x27 + 0x40) counts as positive.
    /// </summary>
    internal class SecurityAccess : ServiceBase<SecurityAccess>, ISecurityAccess
    {
        public SecurityAccess(ICoordinator coordinator)
            : base(coordinator, 0x27, 0x67)
        {
        }

        /// <summary>
        /// Sends without timing parameters and without a callback before sending.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess.RequestParams request)
        {
            base.Request(request, null, null);
        }

        /// <summary>
        /// Passes the callback to the base request; the timing parameters stay null, as this
        /// service has no overload that takes them.
        /// </summary>
        public void Request(Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// The whole response and its length, cast to int, go to ConfirmParams unchanged, so the
        /// response identifier byte is still at index 0 there.
        /// </summary>
        internal override BaseConfirmParams HandlePositiveIndication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            return new Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.SecurityAccess.ConfirmParams(ai, messageData, (int)length);
        }
    }
}
