/*
 * Handles the control-unit reset service, with request byte 0x11 and positive response byte 0x51.
 * Each incoming response becomes one of three things: a positive confirm carrying the reset type
 * and an optional power-down time, a negative confirm, or a format error reported as a timeout.
 * Network-layer failures become internal-error timeouts. When the request is confirmed as sent,
 * the coordinator is told and the session and security managers for that address are reset before
 * the usual confirm reaches the user.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ECUReset;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using log = Torronix.ApciPlus.Logging.DoubleLog;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Handles the request for Iso ECUReset.
    /// </summary>
    /// <seealso cref="Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.IEcuReset" />
    internal class ECUReset : ServiceBase<ECUReset>, IEcuReset
    {
        /// <summary>
        /// The dlog
        /// </summary>
        private static readonly log dlog = new log(typeof(ECUReset));

        /// <summary>
        /// Initializes a new instance of the <see cref="ECUReset"/> class.
        /// </summary>
        /// <param name="coordinator">The coordinator.</param>
        public ECUReset(ICoordinator coordinator) : base(coordinator, 0x11, 0x51)
        {
            this.Coordinator = coordinator;
        }

        /// <summary>
        /// Requests the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="tp">The tp.</param>
        public new void Request(RequestParams request, Action beforeSendingRequest, TimingParameters tp)
        {
            // In this overload the callback comes before the timing, and the two are passed to the
            // base call in its own order.
            base.Request(request, tp, beforeSendingRequest);
        }

        public new void Request(RequestParams request)
        {
            base.Request(request, (TimingParameters?)null);
        }

        public new void Request(RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, (TimingParameters?)null, beforeSendingRequest);
        }

        /// <summary>
        /// IEcuReset Indication
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <param name="ai">The ai.</param>
        /// <param name="messageData">The message data.</param>
        /// <param name="length">The length.</param>
        /// <param name="result">The result.</param>
        internal override void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (result == Result.Ok)
            {
                if (messageData[0] == ConfirmSI)
                {
                    try
                    {
                        // Any exception raised in this block is caught below and reported as an
                        // invalid-message timeout instead of a confirm.
                        if (length < 2)
                        {
                            ConfirmParams.MessageTooShort((int)length, "resetType");
                        }

                        // Byte 1 is the reset type. A third byte, if the buffer has one, becomes
                        // PowerDownTime, and otherwise the value is 0xFF; for example, 51 04 0A
                        // gives reset type 0x04 and power-down time 10. The check uses the
                        // received length, not the array length.
                        ConfirmParams confirmToClient = new ConfirmParams(
                            ai,
                            messageData[1])
                        {
                            PowerDownTime = length > 2 ? messageData[2] : (byte)0xff //test if there is additional byte
                        };

                        ConfirmService(confirmToClient);
                    }
                    catch (Exception e)
                    {
                        Timeout(TimeoutType.InvalidMessageFromPeer, ai, e);
                    }
                }
                else if (messageData[0] == 0x7F && messageData[1] == si)
                {
                    // A negative reply is 0x7F followed by this service's request byte, and the
                    // whole message is passed to NegativeConfirmParams.
                    NegativeConfirmParams confirmToClient = new NegativeConfirmParams(ai, messageData);
                    ConfirmService(confirmToClient);
                }
                else
                {
                    // Any other reply is logged with a hex dump of the received bytes and reported
                    // as an invalid message from the peer.
                    CommunicationException communicationException = new CommunicationException(
                        CommunicationProblem.MessageDataFormatError,
                        $"received messageData:{ByteArray.Format("{0:X2} ", messageData, (int)length)}");
                    Timeout(TimeoutType.InvalidMessageFromPeer, ai, communicationException);
                    dlog.Both.Error(communicationException);
                }
            }
            else
            {
                CommunicationException communicationException = new CommunicationException(
                    CommunicationProblem.NetworkLayerError,
                    $"NetworkLayer returned result: {result}");
                // When the network layer fails, the byte checks are never reached and the failure
                // is reported as an internal-error timeout.
                Timeout(TimeoutType.InternalError, ai, communicationException);
                dlog.Both.Error(communicationException);
            }
        }

        internal override void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception? exception)
        {
            if (result == Result.Ok)
            {
                // Only a successfully sent reset notifies the coordinator and resets the session
                // and security managers; after a failed send, base.Confirm alone reports the
                // result.
                Coordinator.EcuResetConfirm(messageType, ai);
                // Reset Active Closed Session
                ResetSessionAndSecurityManagers(ai);
            }

            base.Confirm(messageType, ai, result, timestamp, exception);
        }
    }
}
