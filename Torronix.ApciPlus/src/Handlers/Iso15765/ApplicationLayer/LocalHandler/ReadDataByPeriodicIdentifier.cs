/*
 * Runs the periodic-data read service and routes the periodic data by a mode fixed at
 * construction. In UUDT mode, the default, the data arrive as raw CAN frames from the data link
 * layer, which must first be attached through Iso11898DatalinkLayerServices. Each such frame is
 * mapped to addressing, logged and raised to UUDTIndication subscribers. In USDT mode the data
 * come through the network-layer Indication as positive replies and are raised to USDTIndication.
 * The request's own confirm, a negative reply, or a timeout goes through ConfirmService or
 * Timeout, and both events are guarded by EventSync.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using System;
    using System.Text;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Communication.ApplicationLayerBase;
    using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
    using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
    using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210;
    using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Utilities;
    using Iso14229Service = Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadDataByPeriodicIdentifier;

    internal class ReadDataByPeriodicIdentifier :
        ServiceBase<ReadDataByPeriodicIdentifier>,
        Communication.Iso14229.ApplicationLayer.IReadDataByPeriodicIdentifier
    {
        #region Construction
        /// <summary>
        /// Selects UUDT delivery, so periodic data are expected as raw data-link frames.
        /// </summary>
        public ReadDataByPeriodicIdentifier(ICoordinator coordinator)
            : this(coordinator, PeriodicIndicationType.UUDTIndication)
        {
        }

        /// <summary>
        /// 0x2A and 0x6A are the request and positive-response identifiers for reading data by
        /// periodic identifier.
        /// </summary>
        public ReadDataByPeriodicIdentifier(
            ICoordinator coordinator,
            PeriodicIndicationType periodicIndicationType)
            : base(coordinator, 0x2A, 0x6A)
        {
            log.DebugDebug("Constructing object");
            this.periodicIndicationType = periodicIndicationType;
        }
        #endregion

        #region IReadDataByPeriodicIdentifier Members

        /// <summary>
        /// The other overloads end here, and this one forwards unchanged to the base, with null for
        /// any option left out.
        /// </summary>
        public void Request(Iso14229Service.RequestParams request,
            TimingParameters? tp, Action beforeSendingRequest)
        {
            base.Request(request, tp, beforeSendingRequest);
        }

        public void Request(Iso14229Service.RequestParams request)
        {
            Request(request, null, null);
        }

        public void Request(Iso14229Service.RequestParams request, Action beforeSendingRequest)
        {
            Request(request, null, beforeSendingRequest);
        }

        /// <summary>
        /// Add and remove take EventSync, the same lock held while the event is raised, so
        /// subscribers can change while indications arrive on another thread.
        /// </summary>
        public event Iso14229Service.USDTIndicationDelegate USDTIndication
        {
            add { lock (EventSync) { usdtIndication += value; } }
            remove { lock (EventSync) { usdtIndication -= value; } }
        }
        private event Iso14229Service.USDTIndicationDelegate usdtIndication;

        public event Iso14229Service.UUDTIndicationDelegate UUDTIndication
        {
            add { lock (EventSync) { uudtIndication += value; } }
            remove { lock (EventSync) { uudtIndication -= value; } }
        }
        private event Iso14229Service.UUDTIndicationDelegate uudtIndication;
      
        /// <summary>
        /// Attaching a layer is what makes UUDT delivery work. Until this is set, no raw frames
        /// reach DatalinkLayerUUDTIndication.
        /// </summary>
        public ILogicalLinkControlServices Iso11898DatalinkLayerServices
        {
            get { return datalinkLayerServices;  }
            set 
            {
                // Unsubscribing from the old layer first means a replaced layer stops feeding this
                // handler and no layer is attached twice.
                if (datalinkLayerServices != null)
                {
                    datalinkLayerServices.L_Data.Indication -= DatalinkLayerUUDTIndication;
                }
                datalinkLayerServices = value;
                // The traffic log is rebuilt for the new layer. It becomes null when value is null
                // or is not a DatalinkLayerHandler.
                trafficLog = UpdateTrafficLog(datalinkLayerServices);
                if (datalinkLayerServices != null)
                {
                    datalinkLayerServices.L_Data.Indication += DatalinkLayerUUDTIndication;
                }
            }
        }
        #endregion

        #region  TrafficLog       
        /// <summary>
        /// Only the concrete DatalinkLayerHandler exposes the connection whose logger name is used
        /// here. Any other implementation gets no traffic log.
        /// </summary>
        private DoubleLog UpdateTrafficLog(ILogicalLinkControlServices linkLayer)
        {
            DatalinkLayerHandler layerHandler = linkLayer as DatalinkLayerHandler;
            if (layerHandler == null)
            {
                return null;
            }
            IConnection connection = layerHandler.ConnectionInfo.Connection;
            return new DoubleLog(LogOffice.ApplicationLog.GetTea2PlusUudtCommunicationLoggerName(connection));
        }
        private void LogTraffic(
            Identifier identifier,
            byte dlc,
            byte[] data,
            uint timeStamp)
        {
            // Reading the field once means a setter running on another thread cannot null it
            // between the check and the call.
            DoubleLog localTrafficLog = trafficLog;
            if (localTrafficLog == null)
            {
                return;
            }
            localTrafficLog.Both.Traffic(
                        new L_DataServer.Iso11898MessageReceive(
                            DatalinkLayerHandler.Primitive.Indication,
                            identifier,
                            dlc,
                            data,
                            timeStamp));
        }
        #endregion

        /// <summary>
        /// Handles every frame the attached data link layer receives, not only periodic ones, so
        /// most of the work is filtering.
        /// </summary>
        private void DatalinkLayerUUDTIndication(Identifier identifier, byte dlc, byte[] data, uint timeStamp)
        {
            log.DebugDebug("UUDT Indication to be processed");
            // In USDT mode periodic data arrive through Indication instead, so raw frames are
            // ignored.
            if (periodicIndicationType != PeriodicIndicationType.UUDTIndication)
            {
                return;
            }
            AI ai = new AI();
            // Frames whose CAN identifier and data do not map to periodic addressing are dropped
            // before they are logged.
            if (!Communication.Iso15765.NetworkLayer.Iso15765AddressConverter.Default.TryGetPeriodicAIFromCanId(identifier, data, out ai))
            {
                return;
            }

            LogTraffic(identifier, dlc, data, timeStamp);
            // With an address extension, byte 0 is the extension and byte 1 the periodic
            // identifier; without one, the identifier is byte 0. A frame too short to hold the
            // identifier is logged but raises nothing.
            if (data.Length < (ai.IsExtensionUsed ? 2 : 1))
            {
                return;
            }
            var periodicDataIdentifier = ai.IsExtensionUsed ? data[1] : data[0];
            Iso14229Service.PeriodicUUDTIndicationParams indicationParams =
                new Iso14229Service.PeriodicUUDTIndicationParams(ai)
                { 
                    PeriodicDataIdentifier = periodicDataIdentifier,
                    TimeStamp = timeStamp
                };

            // Example: with an extension and data AE 05 10 20, the identifier is 05 and index is
            // 2, so DataRecord is 10 20. A frame holding only the identifier gives index 0 and
            // leaves DataRecord unset.
            int index = data.Length - (ai.IsExtensionUsed ? 2 : 1);
            if (index > 0)
            {
                indicationParams.DataRecord = new byte[index];
                Array.Copy(data, (ai.IsExtensionUsed ? 2 : 1), indicationParams.DataRecord, 0, index);
            }

            log.DebugDebug("Sending UUDT Indication to client");
            lock (EventSync)
            {
                if (uudtIndication != null)
                {
                    // BeginInvoke queues the handler call, so this method returns without waiting
                    // for subscribers.
                    foreach (Iso14229Service.UUDTIndicationDelegate handler in uudtIndication.GetInvocationList())
                    {
                        handler.BeginInvoke(indicationParams, null, null);
                    }
                }
            }            
        }

        /// <summary>
        /// Receives network-layer replies. In USDT mode this path carries both the request's
        /// confirm and the periodic data that follow it.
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
                    // In USDT mode, a positive reply longer than the service identifier is
                    // periodic data, not a confirm. Byte 1 is the identifier and any remaining
                    // bytes are the record. It is raised to USDTIndication and the method returns
                    // without confirming. Lengths on this path come from the received length, not
                    // the array length.
                    if (periodicIndicationType == PeriodicIndicationType.USDTIndication && length > 1)
                    { 
                        Iso14229Service.PeriodicUSDTIndicationParams confirmParams = new Iso14229Service.PeriodicUSDTIndicationParams(ai)
                        {
                            PeriodicDataIdentifier = messageData[1]
                        };
                        if (length > 2)
                        {
                            confirmParams.DataRecord = new byte[length - 2];
                            Array.Copy(messageData, 2, confirmParams.DataRecord, 0, confirmParams.DataRecord.Length);
                        }
                        lock (EventSync)
                        {
                            if (usdtIndication != null)
                            {
                                foreach (Iso14229Service.USDTIndicationDelegate handler in usdtIndication.GetInvocationList())
                                {
                                    handler.BeginInvoke(confirmParams, null, null);
                                }
                            }
                        }
                        return;
                    }
                    // In UUDT mode, or for a reply that is only the service identifier, the
                    // positive reply confirms the request itself and carries no data.
                    cp = new Iso14229Service.ConfirmParams(ai);
                }
                else if (messageData[0] == 0x7F && messageData[1] == 0x2A)
                {
                    // A negative reply for this service is 0x7F, then 0x2A, then the response code
                    // at index 2.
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
                    // Any other reply is a format error; the dump covers only the first length
                    // bytes.
                    var ex = new CommunicationException(
                        CommunicationProblem.MessageDataFormatError,
                        string.Format("received messageData:{0}", ByteArray.Format("{0:X2} ", messageData, (int)length)));

                    Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.Unspecified, ai, ex);
                    dlog.Both.Error(ex);
                    return;
                }
                //Send resonse to client

                cp.AddressInfo = ai;

                // Traces the addressing; RA is the extension byte, or a dash without an extension.
                var debugText = new System.Text.StringBuilder("ResponseMessage: ");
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
                ConfirmService(cp);
            }
            else
            {
                var ex = new CommunicationException(
                    CommunicationProblem.NetworkLayerError,
                    string.Format("NetworkLayer returned result: {0}", result.ToString()));
                // Network-layer failures are reported as ResponseFromHigherlayerNotReceived rather
                // than Unspecified.
                Timeout(Communication.Iso15765.ApplicationLayer.TimeoutType.ResponseFromHigherlayerNotReceived, ai, ex);
                dlog.Both.Error(ex);
            }
        }

        /// <summary>
        /// Fixed at construction, and read by both indication paths to decide which one delivers
        /// periodic data.
        /// </summary>
        private readonly PeriodicIndicationType periodicIndicationType;
        /// <summary>
        /// Null until the setter attaches a layer.
        /// </summary>
        private ILogicalLinkControlServices datalinkLayerServices;
        /// <summary>
        /// Replaced on each layer change and read without a lock, which is why LogTraffic takes a
        /// local copy.
        /// </summary>
        private DoubleLog trafficLog;
        private static readonly DoubleLog dlog = new DoubleLog(typeof(ReadDataByPeriodicIdentifier));
    }
}
