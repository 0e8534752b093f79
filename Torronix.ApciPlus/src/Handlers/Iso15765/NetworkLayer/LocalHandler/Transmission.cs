/*
 * Sends one message as ISO 15765-2 frames. A message that fits goes as a single frame; a longer
 * one as a first frame, then consecutive frames in blocks as the receiver's flow control allows,
 * each consecutive frame at least the receiver's minimum separation time after the previous one.
 * Execute hands out the next frame once the previous one has been confirmed and, for consecutive
 * frames, the separation time has passed; RequestTiming says how long a frame must still wait and
 * ConfirmTiming takes the data link's confirm. The
 * transmission ends with Result Ok when the last frame is confirmed, or earlier with the failure:
 * a frame not confirmed (Error) or not within N_As (TimeoutA), no flow control within N_Bs
 * (TimeoutBs), too many wait frames (WftOvrn), overflow (BufferOvflw) or an unknown flow status
 * (InvalidFS). Whenever it becomes ready for a step it signs up with the scheduler.
 */
using System;

using System.Threading;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class Transmission : ISchedulable, ISchedulee, IKeyable
    {
        private const int MaxMessageLength = 4095;

        private enum Phase
        {
            SendFirst,
            WaitConfirm,
            WaitFlowControl,
            WaitSeparation,
            SendConsecutive,
            Done
        }

        private readonly object syncObject = new object();
        private readonly uint asTimeout;
        private readonly uint bsTimeout;
        private readonly uint csTarget;
        private readonly uint wftMax;
        private readonly IScheduler scheduler;
        private readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        private readonly Timer bsTimer;
        private readonly Timer separationTimer;
        private readonly int firstFramePayload;
        private readonly int consecutiveFramePayload;

        private volatile Phase phase = Phase.SendFirst;
        private N_PDU pending;
        private int offset;
        private byte sequenceNumber = 1;
        private byte blockSize;
        private int separationTimeMs;
        private int framesInBlock;
        private uint waitFrames;
        private long requestTime;
        private long lastConsecutiveFrameTime = -1;

        public Transmission(N_SDU sdu, uint asTimeout, uint bsTimeout, uint csTarget, uint wftMax, IScheduler scheduler)
        {
            this.SDU = sdu;
            this.asTimeout = asTimeout;
            this.bsTimeout = bsTimeout;
            this.csTarget = csTarget;
            this.wftMax = wftMax;
            this.scheduler = scheduler;
            this.bsTimer = new Timer(this.BsTimeout, null, Timeout.Infinite, Timeout.Infinite);
            this.separationTimer = new Timer(this.SeparationTimeElapsed, null, Timeout.Infinite, Timeout.Infinite);

            int extension = sdu.AI.IsExtensionUsed ? 1 : 0;
            this.firstFramePayload = 6 - extension;
            this.consecutiveFramePayload = 7 - extension;
            this.IsValid = this.Validate(extension);
        }

        public N_SDU SDU { get; private set; }

        public bool IsValid { get; private set; }

        public Result Result { get; private set; }

        public bool IsDone
        {
            get { return this.phase == Phase.Done; }
        }

        /// <summary>
        /// Set for a RequestConfirm caller, who waits on it.
        /// </summary>
        public ManualResetEvent WakeThreadEvent { get; set; }

        public object Key
        {
            get { return this.SDU.AI; }
        }

        public ISchedulee Schedulee
        {
            get { return this; }
        }

        public bool WantsExecutionTime
        {
            get
            {
                var current = this.phase;
                return current == Phase.SendFirst || current == Phase.SendConsecutive || current == Phase.Done;
            }
        }

        public void Cancel(Result result)
        {
            this.Finish(result);
        }

        /// <summary>
        /// The next frame to send, or null when none is due.
        /// </summary>
        public N_PDU Execute()
        {
            lock (this.syncObject)
            {
                N_SDU sdu = this.SDU;
                if (this.phase == Phase.SendFirst)
                {
                    if (sdu.Length <= this.consecutiveFramePayload)
                    {
                        this.pending = new SingleFrame(sdu.AI, this.Take(0, (int)sdu.Length), sdu.UsePadding, sdu.Converter);
                        this.offset = (int)sdu.Length;
                    }
                    else
                    {
                        this.pending = new FirstFrame(sdu.AI, this.Take(0, this.firstFramePayload), sdu.Length, sdu.UsePadding, sdu.Converter);
                        this.offset = this.firstFramePayload;
                    }
                }
                else if (this.phase == Phase.SendConsecutive)
                {
                    int count = Math.Min(this.consecutiveFramePayload, (int)sdu.Length - this.offset);
                    this.pending = new ConsecutiveFrame(sdu.AI, this.Take(this.offset, count), this.sequenceNumber, sdu.UsePadding, sdu.Converter);
                    this.offset += count;
                    this.sequenceNumber = (byte)((this.sequenceNumber + 1) & 0xF);
                }
                else
                {
                    return null;
                }

                this.phase = Phase.WaitConfirm;
                return this.pending;
            }
        }

        /// <summary>
        /// Milliseconds the frame must still wait: a consecutive frame waits until the separation
        /// time (or the N_Cs target, when that is longer) has passed since the previous one.
        /// </summary>
        public long RequestTiming(N_PDU pdu, ServerStatistics statistics, long nAsAverage)
        {
            lock (this.syncObject)
            {
                long wait = 0;
                if (pdu is ConsecutiveFrame && this.lastConsecutiveFrameTime >= 0)
                {
                    long spacing = Math.Max(this.separationTimeMs, this.csTarget);
                    wait = spacing - (this.clock.ElapsedMilliseconds - this.lastConsecutiveFrameTime) - nAsAverage;
                }

                if (wait <= 0)
                {
                    this.requestTime = this.clock.ElapsedMilliseconds;
                    if (pdu is ConsecutiveFrame && this.lastConsecutiveFrameTime >= 0)
                    {
                        statistics.AddCs(this.requestTime - this.lastConsecutiveFrameTime);
                    }
                }

                return wait;
            }
        }

        /// <summary>
        /// Takes the data link's confirm of the frame just sent.
        /// </summary>
        public void ConfirmTiming(N_PDU pdu)
        {
            bool ready = false;
            lock (this.syncObject)
            {
                if (pdu != this.pending || this.phase != Phase.WaitConfirm)
                {
                    return;
                }

                this.pending = null;
                if (pdu.State != N_PDU.PduState.TransmitConfirmed)
                {
                    this.FinishLocked(Result.Error);
                    return;
                }

                if (this.clock.ElapsedMilliseconds - this.requestTime > this.asTimeout)
                {
                    this.FinishLocked(Result.TimeoutA);
                    return;
                }

                if (this.offset >= this.SDU.Length)
                {
                    this.FinishLocked(Result.Ok);
                    return;
                }

                if (pdu is ConsecutiveFrame)
                {
                    this.lastConsecutiveFrameTime = this.clock.ElapsedMilliseconds;
                    this.framesInBlock++;
                }

                // After the first frame, and after each full block, the receiver's flow control
                // is awaited.
                if (pdu is FirstFrame || (this.blockSize != 0 && this.framesInBlock >= this.blockSize))
                {
                    this.phase = Phase.WaitFlowControl;
                    this.bsTimer.Change(this.bsTimeout, Timeout.Infinite);
                }
                else if (Math.Max(this.separationTimeMs, this.csTarget) > 0)
                {
                    // The next consecutive frame is made once the separation time has passed.
                    this.phase = Phase.WaitSeparation;
                    this.separationTimer.Change(Math.Max(this.separationTimeMs, this.csTarget), Timeout.Infinite);
                }
                else
                {
                    this.phase = Phase.SendConsecutive;
                    ready = true;
                }
            }

            if (ready)
            {
                this.scheduler.SignUp();
            }
        }

        private void SeparationTimeElapsed(object state)
        {
            lock (this.syncObject)
            {
                if (this.phase != Phase.WaitSeparation)
                {
                    return;
                }

                this.phase = Phase.SendConsecutive;
            }

            this.scheduler.SignUp();
        }

        /// <summary>
        /// Notes the arrival of the flow control frame; the N_Bs timer stops.
        /// </summary>
        public void IndicationTiming(FlowControlFrame pdu)
        {
            lock (this.syncObject)
            {
                if (this.phase == Phase.WaitFlowControl)
                {
                    this.bsTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        public void HandleFlowControl(FlowControlFrame flowControl)
        {
            bool ready = false;
            Result? failure = null;
            lock (this.syncObject)
            {
                if (this.phase != Phase.WaitFlowControl)
                {
                    return;
                }

                switch (flowControl.FS)
                {
                    case FlowControlFrame.FlowStatus.ContinueToSend:
                        this.blockSize = flowControl.BS;
                        this.separationTimeMs = SeparationTime(flowControl.STmin);
                        this.framesInBlock = 0;
                        this.waitFrames = 0;
                        long remaining = this.lastConsecutiveFrameTime < 0 ? 0 : Math.Max(this.separationTimeMs, this.csTarget) - (this.clock.ElapsedMilliseconds - this.lastConsecutiveFrameTime);
                        if (remaining > 0)
                        {
                            this.phase = Phase.WaitSeparation;
                            this.separationTimer.Change(remaining, Timeout.Infinite);
                        }
                        else
                        {
                            this.phase = Phase.SendConsecutive;
                            ready = true;
                        }

                        break;
                    case FlowControlFrame.FlowStatus.Wait:
                        if (++this.waitFrames > this.wftMax)
                        {
                            failure = Result.WftOvrn;
                        }
                        else
                        {
                            this.bsTimer.Change(this.bsTimeout, Timeout.Infinite);
                        }
                        break;
                    case FlowControlFrame.FlowStatus.Overflow:
                        failure = Result.BufferOvflw;
                        break;
                    default:
                        failure = Result.InvalidFS;
                        break;
                }
            }

            if (failure.HasValue)
            {
                this.Finish(failure.Value);
            }
            else if (ready)
            {
                this.scheduler.SignUp();
            }
        }

        /// <summary>
        /// A blocking send is worth it only while consecutive frames must keep a separation time.
        /// </summary>
        public bool IsSeparationTimeOfConcern(N_PDU pdu)
        {
            lock (this.syncObject)
            {
                return pdu is ConsecutiveFrame && this.separationTimeMs > 0;
            }
        }

        private void BsTimeout(object state)
        {
            lock (this.syncObject)
            {
                if (this.phase != Phase.WaitFlowControl)
                {
                    return;
                }
            }

            this.Finish(Result.TimeoutBs);
        }

        private void Finish(Result result)
        {
            lock (this.syncObject)
            {
                this.FinishLocked(result);
            }

            this.scheduler.SignUp();
        }

        private void FinishLocked(Result result)
        {
            if (this.phase == Phase.Done)
            {
                return;
            }

            this.Result = result;
            this.phase = Phase.Done;
            this.bsTimer.Dispose();
            this.separationTimer.Dispose();
        }

        private byte[] Take(int start, int count)
        {
            var part = new byte[count];
            Array.Copy(this.SDU.MessageData, start, part, 0, count);
            return part;
        }

        /// <summary>
        /// STmin in milliseconds: 0x00-0x7F are milliseconds, 0xF1-0xF9 are 100-900 microseconds
        /// (taken as 1 ms), and the reserved values count as the longest time, 127 ms.
        /// </summary>
        private static int SeparationTime(byte stMin)
        {
            if (stMin <= 0x7F)
            {
                return stMin;
            }

            return (stMin >= 0xF1 && stMin <= 0xF9) ? 1 : 0x7F;
        }

        /// <summary>
        /// A message must have 1 to 4095 bytes that are really there, a functional message must
        /// fit in a single frame, and its addressing must map to a CAN identifier.
        /// </summary>
        private bool Validate(int extension)
        {
            N_SDU sdu = this.SDU;
            if (sdu.MessageData == null || sdu.Length == 0 || sdu.Length > MaxMessageLength || sdu.Length > sdu.MessageData.Length)
            {
                return false;
            }

            if (sdu.AI.TAType == TAType.Functional && sdu.Length > this.consecutiveFramePayload)
            {
                return false;
            }

            Identifier canId;
            byte[] canData;
            return sdu.Converter != null && sdu.Converter.TryGetCanIdFromAI(sdu.AI.IsExtensionUsed ? MessageType.RemoteDiagnostics : MessageType.Diagnostics, sdu.AI, out canId, out canData);
        }
    }
}
