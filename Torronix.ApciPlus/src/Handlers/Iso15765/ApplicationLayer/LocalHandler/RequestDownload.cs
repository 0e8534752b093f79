/*
 * Handles the RequestDownload service with service identifiers 0x34 and 0x74. Requests go through
 * the ServiceBase path, and Indication decides how each reply ends. A well-formed positive
 * response is decoded into the maximum block length and passed to ConfirmService. A matching
 * negative response becomes NegativeConfirmParams. A malformed reply or a network-layer failure is
 * reported through Timeout and logged.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestDownload;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler {
    class RequestDownload : ServiceBase<RequestDownload>, Communication.Iso14229.ApplicationLayer.IRequestDownload {
        /// <summary>
        /// Declared new, so this type's errors are logged under its own name rather than the
        /// inherited logger.
        /// </summary>
        new static private readonly DoubleLog dlog = new DoubleLog(typeof(RequestDownload));

        internal RequestDownload(ICoordinator coordinator) : base(coordinator, 0x34, 0x74) { }

        public void Request(RequestParams request) {
            base.Request(request, (TimingParameters?)null);
        }

        public void Request(RequestParams request, Action beforeSendingRequest) {
            base.Request(request, null, beforeSendingRequest);
        }

        internal override void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp) {
            using (log.DebugMethod()) {
                BaseConfirmParams confirmParams = null;
                if (result == Result.Ok) {
                    if (messageData[0] == ConfirmSI) {
                        // All the checks and the read sit inside this try, so any exception raised
                        // while decoding is reported as a MessageDataFormatError timeout instead
                        // of a confirm.
                        try {
                            if (length < 2) BaseConfirmParams.MessageTooShort((int)length, "lengthFormatIdentifier");
                            // The high nibble of lengthFormatIdentifier is the number of bytes in
                            // maxNumberOfBlockLength. It must be non-zero, and the low nibble must
                            // be zero. For example, 0x20 means two bytes, so the reply needs at
                            // least four bytes, and 74 20 0F FF yields 0x0FFF, which is 4095.
                            int MNOBL = (messageData[1] & 0xF0) >> 4;
                            if (((messageData[1] & 0x0F) != 0) || ((messageData[1] & 0xF0) == 0)) BaseConfirmParams.MessageContentInvalid(string.Format("lengthFormatIdentifier = 0x{0:X2} is invalid.", messageData[1]));
                            if (length < 2 + MNOBL) BaseConfirmParams.MessageTooShort((int)length, "maxNumberOfBlockLength");
                            confirmParams = new ConfirmParams(ai) { MaxNumberOfBlockLength = BitConverterEx.ToUInt64BigEndian(messageData, 2, MNOBL) };
                        }
                        catch (Exception ex) {
                            Timeout(TimeoutType.MessageDataFormatError, ai, ex);
                            return;
                        }
                    }
                    else if (length >= 3 && messageData[0] == 0x7F && messageData[1] == si) {
                        // A reply of at least three bytes that starts with 0x7F and has si in its
                        // second byte is confirmed as a negative response, with its third byte as
                        // the response code.
                        confirmParams = new NegativeConfirmParams() { Result = Communication.ApplicationLayerBase.Result.Negative, responseCode = messageData[2], SI = messageData[1] };
                    }
                    else {
                        CommunicationException ex = new CommunicationException(CommunicationProblem.MessageDataFormatError, string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));
                        Timeout(TimeoutType.MessageDataFormatError, ai, ex);
                        dlog.Both.Error(ex);
                        return;
                    }
                    // The address info is set here so that both positive and negative confirms
                    // carry it when they reach ConfirmService.
                    confirmParams.AddressInfo = ai;
                    ConfirmService(confirmParams);
                }
                else {
                    CommunicationException ex = new CommunicationException(CommunicationProblem.NetworkLayerError, string.Format("NetworkLayer returned result: {0}", result.ToString()));
                    Timeout(TimeoutType.IndicationError, ai, ex);
                    dlog.Both.Error(ex);
                }
            }
        }
    }
}
