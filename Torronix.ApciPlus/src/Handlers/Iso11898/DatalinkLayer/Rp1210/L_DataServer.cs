/*
 * The L_Data service of the RP1210 data link layer handler: Request sends a frame and reports the
 * outcome through Confirm, RequestConfirm and BlockingRequestConfirm send a frame and return the
 * outcome, and received frames are raised through Indication. Every primitive is written to the
 * CAN traffic log.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Handlers.Iso11898.DatalinkLayer.Rp1210
{
    /// <summary>
    /// All three sending entry points end up in Send, which logs the frame and calls SendFrame.
    /// Request reports through the Confirm event, RequestConfirm returns the result, and
    /// BlockingRequestConfirm does the same as RequestConfirm but asks the driver to block until
    /// the send completes.
    /// </summary>
    internal class L_DataServer : IL_Data, IBlockingIso11898
    {
        /// <summary>
        /// Does the RP1210 send through SendFrame. Its read thread calls Indicate, so Indication
        /// handlers run on that read thread and not on the thread that sent the request.
        /// </summary>
        private readonly DatalinkLayerHandler handler;
        private readonly DoubleLog trafficLog;

        /// <summary>
        /// One CAN frame of the traffic log, written as the primitive, the identifier and the data.
        /// </summary>
        public class Iso11898MessageReceive
        {
            private readonly DatalinkLayerHandler.Primitive primitive;
            private readonly Identifier identifier;
            private readonly byte dlc;
            private readonly byte[] data;
            /// <summary>
            /// Zero for Request entries, because Send logs the frame before any time is known.
            /// Indication entries carry the time stamp taken from the first four bytes of the
            /// received message.
            /// </summary>
            private readonly uint timeStamp;

            public Iso11898MessageReceive(DatalinkLayerHandler.Primitive primitive, Identifier identifier, byte dlc, byte[] data, uint timeStamp)
            {
                this.primitive = primitive;
                this.identifier = identifier;
                this.dlc = dlc;
                this.data = data;
                this.timeStamp = timeStamp;
            }

            public override string ToString()
            {
                var text = new System.Text.StringBuilder();
                text.AppendFormat("{0} {1} [{2}]", this.primitive, this.identifier.ToString("X"), this.dlc);
                // Stops at dlc or at the array length, whichever is smaller, so a dlc larger than
                // the data never reads past it. For example, dlc 8 with 3 data bytes prints three
                // bytes.
                for (int i = 0; i < this.dlc && i < this.data.Length; i++)
                {
                    text.AppendFormat(" {0:X2}", this.data[i]);
                }

                text.AppendFormat(" @{0}", this.timeStamp);
                return text.ToString();
            }
        }

        public L_DataServer(DatalinkLayerHandler handler, DoubleLog trafficLog)
        {
            this.handler = handler;
            this.trafficLog = trafficLog;
        }

        public event L_Data.ConfirmDelegate Confirm;

        public event L_Data.IndicationDelegate Indication;

        public void Request(Identifier identifier, byte dlc, byte[] data)
        {
            RequestResult result = this.Send(identifier, dlc, data, false);
            // Raised on the caller's thread once SendFrame has returned or thrown. With no
            // subscriber, the outcome of a Request is lost.
            this.Confirm?.Invoke(identifier, result.TransferStatus, result.Exception);
        }

        public RequestResult RequestConfirm(Identifier identifier, byte dlc, byte[] data)
        {
            return this.Send(identifier, dlc, data, false);
        }

        public RequestResult BlockingRequestConfirm(Identifier identifier, byte dlc, byte[] data)
        {
            // The true flag becomes 1 as the blocking argument of SendMessage.
            return this.Send(identifier, dlc, data, true);
        }

        internal void Indicate(Identifier identifier, byte dlc, byte[] data, uint timeStamp)
        {
            this.trafficLog.Both.Traffic(new Iso11898MessageReceive(DatalinkLayerHandler.Primitive.Indication, identifier, dlc, data, timeStamp));
            // The traffic log is written before the handlers run, so a frame is logged even if a
            // handler throws. Such an exception reaches ReadThread, which logs it and keeps
            // reading.
            this.Indication?.Invoke(identifier, dlc, data, timeStamp);
        }

        private RequestResult Send(Identifier identifier, byte dlc, byte[] data, bool block)
        {
            // Logging comes before the send, so a frame whose send fails still appears in the
            // traffic log.
            this.trafficLog.Both.Traffic(new Iso11898MessageReceive(DatalinkLayerHandler.Primitive.Request, identifier, dlc, data, 0));
            try
            {
                this.handler.SendFrame(identifier, dlc, data, block);
                // Success is a RequestResult built without an exception.
                return new RequestResult();
            }
            catch (Exception e)
            {
                // Any exception, including the Rp1210Exception that SendFrame throws on a failing
                // return code, is wrapped in the result instead of propagating to the caller.
                return new RequestResult(e);
            }
        }
    }
}
