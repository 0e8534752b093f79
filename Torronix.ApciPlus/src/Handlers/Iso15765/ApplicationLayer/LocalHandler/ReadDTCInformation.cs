/*
 * Runs the trouble-code read service: it sends requests and turns each reply into a confirm params
 * type chosen by the sub-function echoed in the reply. Indication is a thin guard around
 * UnprotectedIndication, so any exception thrown while parsing or confirming becomes an
 * Unspecified timeout rather than escaping to the network layer. Positive replies, negative
 * replies for this service, malformed replies and network-layer failures each end in one
 * ConfirmService or Timeout call.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using System;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Communication.ApplicationLayerBase;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Utilities;
    using Iso14229Service = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDTCInformation;

    internal class ReadDTCInformation :
        ServiceBase<ReadDTCInformation>,
        Communication.Iso14229.ApplicationLayer.IReadDTCInformation
    {
        /// <summary>
        /// 0x19 and 0x59 are the request and positive-response identifiers for reading trouble-code
        /// information. The constructor is internal, so only this assembly creates instances.
        /// </summary>
        internal ReadDTCInformation(ICoordinator coordinator)
            : base(coordinator, 0x19, 0x59)
        {
        }

        /// <summary>
        /// Forwards the timing parameters to the two-argument base Request.
        /// </summary>
        public void Request(Iso14229Service.RequestParams request, TimingParameters tp)
        {
            base.Request(request, tp);
        }

        /// <summary>
        /// Passes null for timing.
        /// </summary>
        public void Request(Iso14229Service.RequestParams request)
        {
            base.Request(request, null);
        }

        /// <summary>
        /// Passes null for timing and forwards the callback, which the base receives along with the
        /// request.
        /// </summary>
        public void Request(Iso14229Service.RequestParams request, Action beforeSendingRequest)
        {
            base.Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Called by the network layer with a received reply; all the parsing happens inside the
        /// try below.
        /// </summary>
        internal override void Indication(
            MessageType messageType,
            AI ai,					
            byte[] messageData,
            uint length,
            Communication.Iso15765.NetworkLayer.Result result, uint timestamp)
        {
            try
            {
                UnprotectedIndication(ai, messageData, length, result);
            }
            catch (Exception ex)
            {
                // Parse errors and exceptions from ConfirmService both land here and are reported
                // against the reply's addressing.
                Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.Unspecified, ai, ex);
            }
        }

        private void UnprotectedIndication(
            AI ai, 					
            byte[] messageData,
            uint length,
            Communication.Iso15765.NetworkLayer.Result result)
        {


            // result is checked first, and messageData is read only when the network layer reports
            // success.
            if (result == Communication.Iso15765.NetworkLayer.Result.Ok)
            {
                if (messageData[0] == ConfirmSI)
                {
                    // A positive reply must hold the service identifier and the echoed report
                    // type. Shorter lengths go to MessageTooShort, and anything it throws is
                    // caught in Indication.
                    if (length < 2)
                    {
                        BaseConfirmParams.MessageTooShort((int)length, "reportType");
                    }

                    Iso14229Service.ConfirmParams cp = null;

                    // Byte 1 echoes the request's sub-function and picks the parser. Each case
                    // passes the whole message, identifier and report type included, with the
                    // addressing to a constructor that reads that report's layout.
                    switch ((ReadDTCSubfunction)messageData[1])
                    {
                        case ReadDTCSubfunction.reportNumberOfDTCByStatusMask:
                            cp = new Iso14229Service.NumberOfDTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCByStatusMask:
                            cp = new Iso14229Service.DTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCSnapshotIdentification:
                            cp = new Iso14229Service.DTCSnapshotIdentificationConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCSnapshotRecordByDTCNumber:
                            cp = new Iso14229Service.DTCSnapshotRecordByDTCNumberConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCSnapshotRecordByRecordNumber:
                            cp = new Iso14229Service.DTCSnapshotRecordByRecordNumberConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCExtendedDataRecordByDTCNumber:
                            cp = new Iso14229Service.DTCExtendedDataRecordByDTCNumberConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportNumberOfDTCBySeverityMaskRecord:
                            cp = new Iso14229Service.NumberOfDTCBySeverityMaskRecordConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCBySeverityMaskRecord:
                            cp = new Iso14229Service.DTCBySeverityMaskRecordConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportSeverityInformationOfDTC:
                            cp = new Iso14229Service.SeverityInformationOfDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportSupportedDTC:
                            cp = new Iso14229Service.SupportedDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportFirstTestFailedDTC:
                            cp = new Iso14229Service.FirstTestFailedDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportFirstConfirmedDTC:
                            cp = new Iso14229Service.FirstConfirmedDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportMostRecentTestFailedDTC:
                            cp = new Iso14229Service.MostRecentTestFailedDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportMostRecentConfirmedDTC:
                            cp = new Iso14229Service.MostRecentConfirmedDTCConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportMirrorMemoryDTCByStatusMask:
                            cp = new Iso14229Service.MirrorMemoryDTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportMirrorMemoryDTCExtendedDataRecordByDTCNumber:
                            cp = new Iso14229Service.MirrorMemoryDTCExtendedDataRecordByDTCNumberConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportNumberOfMirrorMemoryDTCByStatusMask:
                            cp = new Iso14229Service.NumberOfMirrorMemoryDTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportNumberOfEmissionsRelatedOBDDTCByStatusMask:
                            cp = new Iso14229Service.NumberOfEmissionsRelatedOBDDTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportEmissionsRelatedOBDDTCByStatusMask:
                            cp = new Iso14229Service.EmissionsRelatedOBDDTCByStatusMaskConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCFaultDetectionCounter:
                            cp = new Iso14229Service.DTCFaultDetectionCounterConfirmParams(ai, messageData);
                            break;

                        case ReadDTCSubfunction.reportDTCWithPermanentStatus:
                            cp = new Iso14229Service.DTCWithPermanentStatusConfirmParams(ai, messageData);
                            break;

                        default:
                            BaseConfirmParams.MessageContentInvalid(string.Format("reportType = 0x{0:X2} is not supported.", messageData[1]));
                            break;
                    }
                    ConfirmService(cp);
                    return;
                }

                // A negative reply for this service is 0x7F followed by the request identifier
                // held in si, with the response code at index 2.
                if (messageData[0] == 0x7F && messageData[1] == si)
                {
                    NegativeConfirmParams ncp = new NegativeConfirmParams();
                    ncp.AddressInfo = ai;

                    ncp.Result = Communication.ApplicationLayerBase.Result.Negative;
                    // SI is set from si rather than from the reply byte, which the condition has
                    // already shown to be equal.
                    ncp.SI = si;
                    ncp.responseCode = messageData[2];
                    ConfirmService(ncp);
                    return;
                }

                // Any other first byte is a format error. The dump covers only the first length
                // bytes, and the error is both reported through Timeout and logged.
                CommunicationException mdfe = new CommunicationException(
                    CommunicationProblem.MessageDataFormatError,
                    string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));

                Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.Unspecified, ai, mdfe);
                dlog.Both.Error(mdfe);
                return;
            }

            // Reached only when the network layer did not report success; the network result goes
            // into the message and the timeout type is ResponseFromHigherlayerNotReceived.
            var ex = new CommunicationException(
                CommunicationProblem.NetworkLayerError,
                string.Format("Network Layer reported result: {0}", result.ToString()));
            Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.ResponseFromHigherlayerNotReceived, ai, ex);
            dlog.Both.Error(ex);
        }
        /// <summary>
        /// Shared by all instances and used for error logging.
        /// </summary>
        private static readonly DoubleLog dlog = new DoubleLog(typeof(ReadDTCInformation));
    }
}
