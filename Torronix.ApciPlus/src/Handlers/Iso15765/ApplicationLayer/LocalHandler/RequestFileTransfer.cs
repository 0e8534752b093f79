/*
 * Handles the RequestFileTransfer service with service identifiers 0x38 and 0x78, using the same
 * request and Indication flow as RequestDownload. A positive reply is checked field by field.
 * modeOfOperation must be AddFile or Replace. A length byte then gives how many bytes of
 * maxNumberOfBlockLength follow, and one dataFormatIdentifier byte must come after them. Decoded
 * values go to ConfirmService, negative replies become NegativeConfirmParams, and malformed
 * replies or network-layer failures are reported through Timeout and logged.
 */
using System;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestFileTransfer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler {
    class RequestFileTransfer : ServiceBase<RequestFileTransfer>, Communication.Iso14229.ApplicationLayer.IRequestFileTransfer {
        /// <summary>
        /// Declared new, so errors from this type are logged under its own name.
        /// </summary>
        new static private readonly DoubleLog dlog = new DoubleLog(typeof(RequestFileTransfer));

        internal RequestFileTransfer(ICoordinator coordinator) : base(coordinator, 0x38, 0x78) { }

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
                        try {
                            // Three bytes are the minimum: the response identifier,
                            // modeOfOperation and the length byte.
                            if (length < 3) BaseConfirmParams.MessageTooShort((int)length, "lengthFormatIdentifier");
                            byte MOP = messageData[1];
                            // Only the AddFile and Replace modes are accepted, and any other mode
                            // value marks the reply as invalid.
                            switch (MOP) {
                                case (int)Communication.Iso14229.ApplicationLayer.ModeOfOperation.AddFile:
                                case (int)Communication.Iso14229.ApplicationLayer.ModeOfOperation.ReplaceFile: break;
                                default: BaseConfirmParams.MessageContentInvalid(string.Format("modeOfOperation = 0x{0:X2} is not supported.", MOP)); break;
                            }
                            byte LEN = messageData[2];
                            // LEN counts the bytes of maxNumberOfBlockLength, so a value of zero
                            // would leave nothing to read and is rejected.
                            if (LEN == 0) BaseConfirmParams.MessageContentInvalid(string.Format("lengthFormatIdentifier = 0x{0:X2} is invalid.", LEN));
                            if (length < 3 + LEN) BaseConfirmParams.MessageTooShort((int)length, "maxNumberOfBlockLength");
                            ulong MNOBL = BitConverterEx.ToUInt64BigEndian(messageData, 3, LEN);
                            // The dataFormatIdentifier byte comes right after the block length.
                            // With LEN 2, bytes 3 and 4 holding 0x04 0x00 give a block length of
                            // 1024, byte 5 is the dataFormatIdentifier, and the reply must be at
                            // least six bytes long.
                            if (length < 3 + LEN + 1) BaseConfirmParams.MessageTooShort((int)length, "dataFormatIdentifier");
                            confirmParams = new ConfirmParams(ai) { ModeOfOperation = MOP, MaxNumberOfBlockLength = MNOBL, DataFormatIdentifier = messageData[3 + LEN] };
                        }
                        catch (Exception ex) {
                            Timeout(TimeoutType.MessageDataFormatError, ai, ex);
                            return;
                        }
                    }
                    else if (length >= 3 && messageData[0] == 0x7F && messageData[1] == si) {
                        confirmParams = new NegativeConfirmParams() { Result = Communication.ApplicationLayerBase.Result.Negative, responseCode = messageData[2], SI = messageData[1] };
                    }
                    else {
                        CommunicationException ex = new CommunicationException(CommunicationProblem.MessageDataFormatError, string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));
                        Timeout(TimeoutType.MessageDataFormatError, ai, ex);
                        dlog.Both.Error(ex);
                        return;
                    }
                    confirmParams.AddressInfo = ai;
                    ConfirmService(confirmParams);
                }
                else {
                    // A network-layer result other than Ok is reported as an IndicationError
                    // timeout instead of a confirm, and its name is logged.
                    CommunicationException ex = new CommunicationException(CommunicationProblem.NetworkLayerError, string.Format("NetworkLayer returned result: {0}", result.ToString()));
                    Timeout(TimeoutType.IndicationError, ai, ex);
                    dlog.Both.Error(ex);
                }
            }
        }
    }
}
