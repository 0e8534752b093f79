/*
 * Receives one message sent as ISO 15765-2 frames. A single frame completes it at once. A first
 * frame opens a segmented reception: the reception answers with flow control (clear to send, with
 * the block size and separation time of its parameters) and again after every full block, and
 * takes the consecutive frames in sequence. The timing phase tells what is awaited: the confirm of
 * a flow control frame (N_Ar, TimingA), sending it (N_Br, TimingB) or the next consecutive frame
 * (N_Cr, TimingC). When the awaited event does not come in time the timeout callback is called
 * with the address of the incoming frames.
 */
using System;

using System.Threading;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class Reception : IKeyable
    {
        private readonly object syncObject = new object();
        private readonly ParameterServer.ReceptionParameters parameters;
        private readonly uint arTimeout;
        private readonly uint brTarget;
        private readonly uint crTimeout;
        private readonly Action<AI, uint> timeoutCallback;
        private readonly bool usePadding;
        private readonly bool sendWithPadding;
        private readonly IIso15765AddressConverter converter;
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private Timer timer;
        private object timerToken;

        private byte[] messageData;
        private uint length;
        private uint received;
        private byte expectedSequenceNumber = 1;
        private int framesInBlock;
        private bool flowControlDue;
        private long lastIndicationTime;
        private AI ai;
        private MessageType messageType;
        private uint lastTimeStamp;

        /// <summary>
        /// Reception of a single frame.
        /// </summary>
        public Reception(bool usePadding, bool sendWithPadding, IIso15765AddressConverter converter)
            : this(null, 0, 0, 0, null, usePadding, sendWithPadding, converter)
        {
        }

        /// <summary>
        /// Reception of a message that starts with a first frame.
        /// </summary>
        public Reception(ParameterServer.ReceptionParameters parameters, uint arTimeout, uint brTarget, uint crTimeout, Action<AI, uint> timeoutCallback, bool usePadding, bool sendWithPadding, IIso15765AddressConverter converter)
        {
            this.parameters = parameters;
            this.arTimeout = arTimeout;
            this.brTarget = brTarget;
            this.crTimeout = crTimeout;
            this.timeoutCallback = timeoutCallback;
            this.usePadding = usePadding;
            this.sendWithPadding = sendWithPadding;
            this.converter = converter;
        }

        public object Key
        {
            get { return this.ai; }
        }

        public bool IsDone { get; private set; }

        public TimingType Timing { get; private set; }

        public N_SDU SDU
        {
            get
            {
                lock (this.syncObject)
                {
                    return new N_SDU(this.messageType, this.ai, this.messageData, this.received, this.usePadding, this.converter);
                }
            }
        }

        /// <summary>
        /// Adds a received frame. Returns false for a frame that does not fit the reception, for
        /// instance a consecutive frame with the wrong sequence number; the reception then ends.
        /// </summary>
        public bool Append(N_PDU pdu)
        {
            lock (this.syncObject)
            {
                this.lastIndicationTime = this.clock.ElapsedMilliseconds;
                this.lastTimeStamp = pdu.TimeStamp;
                if (pdu is SingleFrame singleFrame)
                {
                    this.Start(pdu);
                    this.messageData = singleFrame.N_Data;
                    this.length = this.received = singleFrame.SF_DL;
                    this.IsDone = true;
                    return true;
                }

                if (pdu is FirstFrame firstFrame && this.parameters != null)
                {
                    this.Start(pdu);
                    this.length = firstFrame.FF_DL;
                    if (this.length <= firstFrame.N_Data.Length)
                    {
                        return false;
                    }

                    this.messageData = new byte[this.length];
                    this.Copy(firstFrame.N_Data);
                    this.flowControlDue = true;
                    this.Timing = TimingType.TimingB;
                    return true;
                }

                if (pdu is ConsecutiveFrame consecutiveFrame && this.messageData != null && !this.IsDone)
                {
                    if (consecutiveFrame.SN != this.expectedSequenceNumber)
                    {
                        this.StopTimer();
                        return false;
                    }

                    this.expectedSequenceNumber = (byte)((this.expectedSequenceNumber + 1) & 0xF);
                    this.Copy(consecutiveFrame.N_Data);
                    this.framesInBlock++;
                    if (this.received >= this.length)
                    {
                        this.IsDone = true;
                        this.StopTimer();
                    }
                    else if (this.parameters.BlockSize != 0 && this.framesInBlock >= this.parameters.BlockSize)
                    {
                        this.flowControlDue = true;
                        this.Timing = TimingType.TimingB;
                        this.StopTimer();
                    }
                    else
                    {
                        this.StartTimer(this.crTimeout, TimingType.TimingC);
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The flow control frame to send now, or null when none is due.
        /// </summary>
        public FlowControlFrame GetFlowControl()
        {
            lock (this.syncObject)
            {
                if (!this.flowControlDue || this.IsDone)
                {
                    return null;
                }

                this.flowControlDue = false;
                this.framesInBlock = 0;
                return new FlowControlFrame(this.ai.Swap(), FlowControlFrame.FlowStatus.ContinueToSend, this.parameters.BlockSize, this.parameters.SeparationTimeMin, this.sendWithPadding, this.converter);
            }
        }

        /// <summary>
        /// When the flow control is to be held back for longer than the sender waits for it (its
        /// N_Bs, taken as the receiver's own N_Ar), a wait frame is queued first so the sender
        /// keeps waiting.
        /// </summary>
        public void PossiblyInsertWaitFrames(SyncQueue<N_PDU> queue, FlowControlFrame flowControl)
        {
            lock (this.syncObject)
            {
                if (this.brTarget >= this.arTimeout && this.arTimeout > 0)
                {
                    queue.Add(new FlowControlFrame(flowControl.AI, FlowControlFrame.FlowStatus.Wait, 0, 0, this.sendWithPadding, this.converter));
                }
            }
        }

        /// <summary>
        /// Milliseconds the flow control frame must still wait: until the N_Br target has passed
        /// since the frame that made it due. Wait frames go at once.
        /// </summary>
        public long RequestTiming(N_PDU pdu, ServerStatistics statistics, long nAsAverage)
        {
            lock (this.syncObject)
            {
                var flowControl = pdu as FlowControlFrame;
                if (flowControl != null && flowControl.FS == FlowControlFrame.FlowStatus.Wait)
                {
                    return 0;
                }

                long elapsed = this.clock.ElapsedMilliseconds - this.lastIndicationTime;
                long wait = this.brTarget - elapsed - nAsAverage;
                if (wait <= 0)
                {
                    statistics.AddBr(elapsed);
                    this.StartTimer(this.arTimeout, TimingType.TimingA);
                }

                return wait;
            }
        }

        /// <summary>
        /// Takes the data link's confirm of a flow control frame sent by this reception. A
        /// clear-to-send frame starts the wait for the next consecutive frame; a frame that was not
        /// confirmed ends the reception with a TimingA timeout.
        /// </summary>
        public void ConfirmTiming(N_PDU pdu)
        {
            lock (this.syncObject)
            {
                var flowControl = pdu as FlowControlFrame;
                if (flowControl == null)
                {
                    return;
                }

                if (pdu.State != N_PDU.PduState.TransmitConfirmed)
                {
                    this.StartTimer(0, TimingType.TimingA);
                    return;
                }

                if (flowControl.FS == FlowControlFrame.FlowStatus.ContinueToSend)
                {
                    this.StartTimer(this.crTimeout, TimingType.TimingC);
                }
            }
        }

        /// <summary>
        /// A consecutive frame arrived; the N_Cr timer starts again in Append.
        /// </summary>
        public void IndicationTiming(ConsecutiveFrame pdu)
        {
            lock (this.syncObject)
            {
                this.StopTimer();
            }
        }

        private void Start(N_PDU pdu)
        {
            this.ai = pdu.AI;
            this.messageType = pdu.Format == N_PDU.AddressingFormat.Mixed ? MessageType.RemoteDiagnostics : MessageType.Diagnostics;
        }

        private void Copy(byte[] data)
        {
            int count = (int)Math.Min(data.Length, this.length - this.received);
            Array.Copy(data, 0, this.messageData, this.received, count);
            this.received += (uint)count;
        }

        private void StartTimer(uint timeout, TimingType timing)
        {
            this.StopTimer();
            this.Timing = timing;
            if (this.timeoutCallback != null)
            {
                // The token tells this timer's expiry from that of a timer stopped before.
                this.timerToken = new object();
                this.timer = new Timer(this.TimerElapsed, this.timerToken, timeout, Timeout.Infinite);
            }
        }

        private void StopTimer()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
                this.timerToken = null;
            }
        }

        private void TimerElapsed(object state)
        {
            lock (this.syncObject)
            {
                if (state != this.timerToken || this.IsDone)
                {
                    return;
                }

                this.StopTimer();
            }

            this.timeoutCallback(this.ai, this.lastTimeStamp);
        }
    }
}
