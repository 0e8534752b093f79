/*
 * Handles the service that dynamically defines data identifiers, with request byte 0x2C and
 * positive response byte 0x6C as the constructor gives. Requests go to ServiceBase, and each
 * positive response becomes a ConfirmParams built from the raw bytes. Sending, negative responses
 * and timeouts are left to ServiceBase. The three Request overloads differ only in whether a
 * timing and a pre-send callback are given.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.DynamicallyDefineDataIdentifier;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Handles the request for Iso DynamicallyDefineDataIdentifier.
    /// </summary>
    /// <seealso cref="Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.IDynamicallyDefineDataIdentifier" />
    internal class DynamicallyDefineDataIdentifier : ServiceBase<DynamicallyDefineDataIdentifier>, IDynamicallyDefineDataIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicallyDefineDataIdentifier"/> class.
        /// </summary>
        /// <param name="coordinator">The Coordinator.</param>
        public DynamicallyDefineDataIdentifier(ICoordinator coordinator) : base(coordinator, 0x2C, 0x6C)
        {
        }

        /// <summary>
        /// Requests the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="tp">The tp.</param>
        public new void Request(BaseDynamicDidRequestParams request, TimingParameters tp)
        {
            // A caller-given timing is passed straight to the base request.
            base.Request(request, tp);
        }

        public new void Request(BaseDynamicDidRequestParams request)
        {
            // No timing is passed, and the cast selects the nullable-timing overload of the base
            // Request.
            base.Request(request, (TimingParameters?)null);
        }

        public new void Request(BaseDynamicDidRequestParams request, System.Action beforeSendingRequest)
        {
            // The callback goes to the base request together with an empty timing, and the base
            // request decides when the callback runs relative to sending.
            base.Request(request, (TimingParameters?)null, beforeSendingRequest);
        }

        /// <summary>
        /// handles the SM confirm positive indication.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="ai">The ai.</param>
        /// <param name="messageData">The message data.</param>
        /// <param name="length">The length.</param>
        /// <param name="result">The result.</param>
        internal override BaseConfirmParams HandlePositiveIndication(Communication.Iso15765.NetworkLayer.MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            // The whole message, service byte included, goes to ConfirmParams with its received
            // length, so the response fields are decoded there rather than in this handler.
            return new ConfirmParams(ai, messageData, (int)length);
        }
    }
}
