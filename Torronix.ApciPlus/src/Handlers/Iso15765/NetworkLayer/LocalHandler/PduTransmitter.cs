/*
 * Sends network layer frames on the data link and waits for the data link's confirm, recording
 * in the frame whether the send was confirmed. A blocking send goes through the data link's
 * blocking API. N_AsAverage is the running average, in milliseconds, of the time a send takes.
 */
using System;

using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class PduTransmitter
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(PduTransmitter));

        private readonly ILogicalLinkControlServices dataLinkLayer;
        private long sendTotalMs;
        private long sendCount;

        /// <summary>
        /// Set by the frame server before each send.
        /// </summary>
        public TimeMonitor m_monitor;

        public PduTransmitter(ILogicalLinkControlServices dataLinkLayer)
        {
            this.dataLinkLayer = dataLinkLayer;
        }

        public long N_AsAverage
        {
            get { return this.sendCount == 0 ? 0 : this.sendTotalMs / this.sendCount; }
        }

        public void Send(N_PDU pdu, bool blocking)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            pdu.State = N_PDU.PduState.Requested;
            try
            {
                RequestResult result;
                var blockingDataLink = this.dataLinkLayer.L_Data as IBlockingIso11898;
                if (blocking && blockingDataLink != null)
                {
                    result = blockingDataLink.BlockingRequestConfirm(pdu.identifier, pdu.dlc, pdu.data);
                }
                else
                {
                    result = this.dataLinkLayer.L_Data.RequestConfirm(pdu.identifier, pdu.dlc, pdu.data);
                }

                pdu.State = result.TransferStatus == TransferStatus.Complete ? N_PDU.PduState.TransmitConfirmed : N_PDU.PduState.TransmitNotComplete;
                if (result.Exception != null)
                {
                    log.Private.Warn(result.Exception);
                }
            }
            catch (Exception e)
            {
                pdu.State = N_PDU.PduState.RequestFailed;
                log.Private.Warn(e);
            }

            this.sendTotalMs += stopwatch.ElapsedMilliseconds;
            this.sendCount++;
        }
    }
}
