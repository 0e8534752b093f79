/*
 * Runs the read-data-by-identifier service: the request overloads send it, and Indication turns
 * the control unit's reply into exactly one outcome for the client. A positive reply becomes a
 * ConfirmParams carrying the bytes after the service identifier. A negative reply for this service
 * becomes a NegativeConfirmParams. Any other reply content, or a network-layer failure, is
 * reported through Timeout with a CommunicationException and written to the error log.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using System;
    using Torronix.ApciPlus.Communication.ApplicationLayerBase;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Utilities;
    using Iso14229Service = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDataByIdentifier;

    internal class ReadDataByIdentifier :
        ServiceBase<ReadDataByIdentifier>,
        IReadDataByIdentifier
    {
        #region Construction
        /// <summary>
        /// 0x22 and 0x62 are the ISO 14229 request identifier for this service and its
        /// positive-response identifier (the request plus 0x40), and Indication compares reply byte
        /// 0 against ConfirmSI.
        /// </summary>
        public ReadDataByIdentifier(ICoordinator coordinator)
            : base(coordinator, 0x22, 0x62)
        {
            log.DebugDebug("Constructing object");
        }
        #endregion

        #region IReadDataByIdentifier Members
        /// <summary>
        /// The three shorter overloads all forward to the four-argument one and pass null for each
        /// option left out.
        /// </summary>
        public void Request(Iso14229Service.RequestParams request)
        {
            Request(request, null, null);
        }

        public void Request(
            Iso14229Service.RequestParams request,
            TimingParameters? timingParameters)
        {
            Request(request, timingParameters, null);
        }

        public void Request(Iso14229Service.RequestParams request, Action beforeSendingRequest)
        {
            Request(request, null, beforeSendingRequest);
        }


        /// <summary>
        /// Uses new to hide the base Request so the interface method takes the typed request
        /// params; it forwards all three arguments unchanged.
        /// </summary>
        public new void Request(
            Iso14229Service.RequestParams request,
            TimingParameters? tp, Action beforeSendingRequest)
        {
            base.Request(request, tp, beforeSendingRequest);
        }

        /// <summary>
        /// Called by the network layer with a received reply. Every path ends in either
        /// ConfirmService or Timeout, never both.
        /// </summary>
        override internal void Indication(
            MessageType messageType,
            AI ai,
            byte[] messageData,
            uint length,
            Communication.Iso15765.NetworkLayer.Result result, uint timestamp)
        {
            log.DebugDebug("Indication");
            if (result == Communication.Iso15765.NetworkLayer.Result.Ok)
            {
                log.DebugDebug("Respons for this service");
                BaseConfirmParams cp = null;

                if (messageData[0] == ConfirmSI)
                {
                    try
                    {
                        // A positive reply needs the service identifier, two identifier bytes and
                        // at least one data byte, so lengths below 4 are passed to
                        // MessageTooShort. The catch below reports any exception raised up to the
                        // copy.
                        if (length < 3)
                        {
                            BaseConfirmParams.MessageTooShort((int)length, "dataIdentifier");
                        }
                        if (length < 4)
                        {
                            BaseConfirmParams.MessageTooShort((int)length, "dataRecord");
                        }
                        Iso14229Service.ConfirmParams confirmParams = new Iso14229Service.ConfirmParams(ai)
                        {
                            DataRecord = new byte[length - 1]
                        };
                        // DataRecord keeps everything after the service identifier, the identifier
                        // bytes included. For the 5-byte reply 62 F1 90 41 42, DataRecord is F1 90
                        // 41 42.
                        Array.Copy(messageData, 1, confirmParams.DataRecord, 0, length - 1);

                        cp = confirmParams;
                    }
                    catch (Exception ex)
                    {
                        // The early return keeps a confirm from following the reported timeout.
                        Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.Unspecified, ai, ex);
                        return;
                    }
                }
                else if (messageData[0] == 0x7F && length >= 3 && messageData[1] == 0x22)
                {
                    // A negative reply is 0x7F, then the rejected service identifier, then a
                    // response code. NegativeResponseSI is taken from byte 0, so it always holds
                    // 0x7F here.
                    cp = new NegativeConfirmParams()
                    {
                        Result = Communication.ApplicationLayerBase.Result.Negative,
                        NegativeResponseSI = messageData[0],
                        SI = messageData[1],
                        responseCode = messageData[2]
                    };
                }
                else
                {
                    // Any other reply is a format error, and the hex dump covers only the first
                    // length bytes.
                    var ex = new CommunicationException(
                        CommunicationProblem.MessageDataFormatError,
                        string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));

                    Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.Unspecified, ai, ex);
                    dlog.Both.Error(ex);
                    return;
                }
                //Send resonse to client

                cp.AddressInfo = ai;

                // Builds a one-line trace of the reply's addressing. RA shows the address
                // extension byte, or a dash when no extension is used.
                var debugText=new System.Text.StringBuilder("ResponseMessage: ");
                debugText.AppendFormat(" SA={0:X2}", ai.SA);
                debugText.AppendFormat(" TA={0:X2}", ai.TA);
                debugText.AppendFormat(" TAType={0}", ai.TAType);
                if (ai.IsExtensionUsed)
                {
                    debugText.AppendFormat(" RA={0:X2}", ai.AE);
                }
                else
                {
                    debugText.Append(" RA=-");                   
                }
                debugText.AppendFormat(" Data= {0}", ByteArray.Format("{0:X2} ", messageData));
                log.DebugDebug(debugText.ToString());
                log.DebugDebug("Invoke confirm event");
                // Delivers cp to the client once its addressing has been set.
                ConfirmService(cp);
            }
            else
            {                
                var ex = new CommunicationException(
                    CommunicationProblem.NetworkLayerError,
                    string.Format("NetworkLayer returned result: {0}", result.ToString()));
                // Network-layer failures are reported as ResponseFromHigherlayerNotReceived, which
                // keeps them apart from the Unspecified type used for bad reply content.
                Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.ResponseFromHigherlayerNotReceived, ai, ex);
                dlog.Both.Error(ex);
            }
        }

        #endregion
        private static readonly DoubleLog dlog = new DoubleLog(typeof(ReadDataByIdentifier));
    }
}
