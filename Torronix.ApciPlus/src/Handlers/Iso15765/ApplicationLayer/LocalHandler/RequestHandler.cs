/*
 * Drives a single diagnostic request through its life: SetRequest loads it, BlockNewRequests or
 * BlockNewFunctionalRequests may take a semaphore, and StartRequest validates the request, arms
 * the confirm timer and hands the bytes to either a direct ICommunicationServices or an
 * INetworkLayerProvider. The transport callbacks (Confirm, Indication, IndicationFF) and five
 * TimingTimer expiries all run under one syncObject, and each one branches into a Normal or a
 * Detection variant depending on whether the request timing carries a DetectionMode. In normal
 * mode, the P2 and P3 windows, per-node pending lists and a retry counter decide when the request
 * ends. In detection mode, the request is resent periodically until an answer arrives or P2
 * expires. Every end path forwards a confirm, indication or timeout to the IReceiver, and
 * ReportHandlerIdle then raises HandlerIdle and sets the event that WaitForIdle waits on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.Common;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Subclasses set name and may override the virtual transport callbacks and ResetRequest. Most
    /// of the state below is read and changed while holding syncObject.
    /// </summary>
    internal abstract class RequestHandler : IReceiver, IDisposable
    {
        /// <summary>
        /// Invoked by SendRequest before every send that goes through it, with the link control
        /// type given to StartRequest; normal-mode repeats pass null, and detection-mode resends do
        /// not call it at all.
        /// </summary>
        internal delegate void CheckForTransitionBaudrateAndConfirmationDelegate(LinkControlType? type);
        /// <summary>
        /// Invoked at the start of every confirm callback in both modes, before the disposed check
        /// and before the confirm is matched to this request.
        /// </summary>
        internal delegate void ConfirmTransitionBaudrateIfNeededDelegate();

        private CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation;
        private ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded;

        /// <summary>
        /// Holds the exception from the last failed length or negative-response check. BeginRequest
        /// and each valid-length indication clear it, and GetError prefers it over a transport read
        /// error when a timeout is reported.
        /// </summary>
        internal Exception indicationLengthException;

        private bool isStarted; // Has been started (by handler manager), after found, but not yet concluded.

        /// <summary>
        /// IsBusy is true while any of these five timers is active. SendRequest refuses to send
        /// while any of them runs, and HandleIfFinalTimer concludes only when all have stopped. P2
        /// and P3 bound the response windows, the confirm timer waits for the transmit
        /// confirmation, the indication timer waits for the rest of a multi-frame message, and
        /// RepeatRequestTimer delays a resend.
        /// </summary>
        internal TimingTimer P2Timer;
        internal TimingTimer P3Timer;
        internal TimingTimer NetworkLayerConfirmTimer;
        internal TimingTimer NetworkLayerIndicationTimer;
        internal TimingTimer RepeatRequestTimer;

        private bool isOneResponseReceived; // At least one message has already been received, used to know when to stop P2Timer in Physical mode.
        
        private ICommunicationServices networkLayer;
        private INetworkLayerProvider networkLayerProvider;

        /// <summary>
        /// Base wait in milliseconds between a first frame and the complete indication;
        /// GetFFToIndicationTimeout adds the announced length to it.
        /// </summary>
        private const int FFIndicationToIndicationTimeout = 10000;
        /// <summary>
        /// Base wait in milliseconds for a transmit confirmation; GetRequestToConfirmTimeout adds a
        /// margin for longer messages.
        /// </summary>
        private const int RequestToConfirmBaseTimeout = 10000;

        public delegate void HandlerIdleDelegate(RequestHandler handler);
        /// <summary>
        /// Raised by ReportHandlerIdle just before isIdle is set, so a WaitForIdle caller wakes
        /// only after the subscribers have run.
        /// </summary>
        public event HandlerIdleDelegate HandlerIdle;

        private MessageRequest request;
        private IReceiver receiver;

        /// <summary>
        /// Stored by RepeatRequest and used only in the log entry written when the resend happens.
        /// </summary>
        private enum RepeatReason
        {
            None,
            ConfirmFailure,
            P2Timeout,
            IndicationFailure
        }

        private RepeatReason repeatReason;
        /// <summary>
        /// Number of resends done for the current request. BeginRequest resets it, and
        /// RepeatRequestNormalTimeout increments it. With Retries at 2, a request can go out three
        /// times: the first send plus two repeats.
        /// </summary>
        private int repeatCount;
        /// <summary>
        /// Source addresses that already gave a final answer to the current send. For functional
        /// requests, later messages from these addresses are dropped. The list is cleared before
        /// every send, so a repeat accepts the same nodes again.
        /// </summary>
        private readonly List<ushort> respondedNodes = new List<ushort>();

        /// <summary>
        /// Nodes that answered with a 0x78 negative response and have not yet given a final answer.
        /// While any remain, P2 uses P2ClientExt, and a final timeout is reported as Application.
        /// </summary>
        internal List<ushort> EnhancedTimeoutPendingNodes = new List<ushort>();
        /// <summary>
        /// Nodes whose first frame arrived but whose complete indication has not. Any entry still
        /// present when the last timer stops produces a NobodyTransmittingFrames timeout.
        /// </summary>
        internal List<ushort> FirstFrameReceivedPendingNodes = new List<ushort>();

        protected string name;

        /// <summary>
        /// Used only when there is no network layer provider; see syncObject.
        /// </summary>
        private readonly object _syncObject = new object();

        // This makes it possible to block new requests.
        private const int BlockNewRequestsTimeoutMarginMs = 2000;

        /// <summary>
        /// A default DateTime means not yet set. IsNrc78Timeout stamps it at the first 0x78
        /// response after SetRequest, and the NRC78 limit is measured from that moment.
        /// </summary>
        internal DateTime StartTime;
        /// <summary>
        /// Fixed by SetRequest from Timing.DetectionMode; every callback and timer handler branches
        /// on it.
        /// </summary>
        private bool detectionModeOn;
        /// <summary>
        /// Lets detection mode forward at most one confirm per SetRequest, even though the request
        /// may be sent many times.
        /// </summary>
        private bool isConfirmedToReceiver;
        /// <summary>
        /// The most recent matching confirm in detection mode; ConcludeDetectionTimeout uses it to
        /// choose what to report.
        /// </summary>
        private MessageConfirm LastConfirmInDetectionMode;
        /// <summary>
        /// Set when P2 expires in detection mode while a confirm is still outstanding. The next
        /// confirm, or the confirm timeout, then concludes the request.
        /// </summary>
        private bool waitForDetectionConfirm;
        /// <summary>
        /// When set, a TimeoutA or BusOff confirm ends detection at once instead of leading to
        /// another resend.
        /// </summary>
        private bool breakOnTimeoutAOrError;
        /// <summary>
        /// Set once this handler holds the request or functional semaphore; the Release helpers
        /// release only when the matching flag is set, and clear it.
        /// </summary>
        protected bool IHaveTheRequestSynchronization;
        protected bool IHaveTheFunctionalSynchronisation;

        /// <summary>
        /// Provider form. networkLayerProvider is assigned before ConstructorInit so that
        /// syncObject, and with it the lock given to every timer, is the provider's shared lock. No
        /// transport events are subscribed here.
        /// </summary>
        internal RequestHandler(DoubleLog log, MessageRequest request, IReceiver receiver, INetworkLayerProvider networkLayerProvider, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
        {
            this.networkLayerProvider = networkLayerProvider;
            ConstructorInit(log, request, receiver, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded);
        }

        /// <summary>
        /// Direct form. Events are subscribed after ConstructorInit, so a callback that arrives at
        /// once already finds the timers created instead of treating the handler as disposed.
        /// </summary>
        internal RequestHandler(DoubleLog log, MessageRequest request, IReceiver receiver, ICommunicationServices networkLayer, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
        {
            this.networkLayer = networkLayer;

            ConstructorInit(log, request, receiver, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded);
            SubscribeNetworkLayerEvents(networkLayer);
        }

        /// <summary>
        /// Builds a handler with neither transport set, so syncObject falls back to the private
        /// lock.
        /// </summary>
        private RequestHandler(DoubleLog log, MessageRequest request, IReceiver receiver, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
        {
            ConstructorInit(log, request, receiver, checkForTransitionBaudrateAndConfirmation, confirmTransitionBaudrateIfNeeded);
        }

        /// <summary>
        /// CreateTimers runs before SetRequest; SetRequest does not touch the timers.
        /// </summary>
        private void ConstructorInit(DoubleLog log, MessageRequest request, IReceiver receiver, CheckForTransitionBaudrateAndConfirmationDelegate checkForTransitionBaudrateAndConfirmation, ConfirmTransitionBaudrateIfNeededDelegate confirmTransitionBaudrateIfNeeded)
        {
            using (log.Private.Constructor())
            {
                this.log = log;
                this.checkForTransitionBaudrateAndConfirmation = checkForTransitionBaudrateAndConfirmation;
                this.confirmTransitionBaudrateIfNeeded = confirmTransitionBaudrateIfNeeded;
                Statistics = new ChannelStatistics();
                CreateTimers();
                SetRequest(request, receiver);
            }
        }

        protected DoubleLog log { get; private set; }

        public ChannelStatistics Statistics { get; private set; }

        /// <summary>
        /// Reads and writes take the lock, so a callback holding the lock sends all of its reports
        /// to the same receiver.
        /// </summary>
        internal IReceiver Receiver
        {
            get
            {
                lock (syncObject)
                {
                    return receiver;
                }
            }
            set
            {
                lock (syncObject)
                {
                    receiver = value;
                }
            }
        }

        /// <summary>
        /// Loads a new request without stopping timers or clearing the pending lists. Clears the
        /// started and confirmed flags and StartTime, and takes the detection settings from the
        /// request timing.
        /// </summary>
        public void SetRequest(MessageRequest request, IReceiver receiver)
        {
            lock (this.syncObject)
            {
                isStarted = false;
                isConfirmedToReceiver = false;
                LastConfirmInDetectionMode = null;

                this.request = request;
                this.receiver = receiver;

                StartTime = new DateTime();

                this.detectionModeOn = request.Timing.DetectionMode != null;

                if (detectionModeOn)
                {
                    breakOnTimeoutAOrError = request.Timing.DetectionMode.BreakOnTimeoutAOrError;
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                lock (syncObject)
                {
                    return !AreAllTimersStopped();
                }
            }
        }

        public bool IsStarted
        {
            get
            {
                lock (syncObject)
                {
                    return isStarted;
                }
            }
        }
        
        /// <summary>
        /// Starts signalled. BeginRequest resets it and ReportHandlerIdle sets it again.
        /// </summary>
        private readonly ManualResetEvent isIdle = new ManualResetEvent(true);

        /// <summary>
        /// Returns false if the request has not gone idle within timeoutMs.
        /// </summary>
        public bool WaitForIdle(int timeoutMs)
        {
            return isIdle.WaitOne(timeoutMs);
        }

        /// <summary>
        /// Binary semaphores used only without a provider; with a provider,
        /// FunctionalSynchronization and RequestSynchronization return the provider's shared ones
        /// instead.
        /// </summary>
        private LoggingSemaphore functionalSynchronization = new LoggingSemaphore(new Semaphore(1, 1), "RequestHandler Local FunctionalSynchronization");

        private LoggingSemaphore requestSynchronization = new LoggingSemaphore(new Semaphore(1, 1), "RequestHandler Local RequestSynchronization");

        /// <summary>
        /// Tests whether the functional reservation is free by taking it and returning it straight
        /// away. Gives false on timeout or on any exception, and nothing stays held.
        /// </summary>
        public bool WaitForFunctionalUnblocked(int timeoutMs)
        {
            try
            {
                bool tookReservation = FunctionalSynchronization.WaitOne(timeoutMs, false);
                if (tookReservation)
                {
                    FunctionalSynchronization.Release();
                }
                return tookReservation;
            }
            catch
            {
                return false;
            }
        }

        public bool StartRequest()
        {
            return StartRequest(null);
        }

        /// <summary>
        /// Holds the lock across BeginRequest and SendRequest, so no callback sees the reset
        /// counters before the confirm timer is armed. Returns false, with isStarted already true,
        /// if a timer from an earlier send is still running.
        /// </summary>
        public bool StartRequest(LinkControlType? linkControlType)
        {
            lock (syncObject)
            {
                isStarted = true;
                BeginRequest();
                return SendRequest(linkControlType);
            }
        }

        /// <summary>
        /// Stops all timers and clears the pending lists. Sends no report to the receiver and does
        /// not set the idle event.
        /// </summary>
        public virtual void ResetRequest()
        {
            lock (syncObject)
            {
                isStarted = true;
                ClearPendingLists();
                StopAllTimers();
            }
        }

        /// <summary>
        /// The Release helpers act only if this handler took the matching reservation; otherwise
        /// the semaphores are left untouched.
        /// </summary>
        public virtual void ResetAndReleaseBlocks()
        {
            ResetRequest();
            ReleaseRequestSynchronization();
            ReleaseFunctionalSynchronization();
        }

        public bool BlockNewFunctionalRequests()
        {
            return BlockNewFunctionalRequests(BlockNewRequestsTimeoutMs);
        }

        /// <summary>
        /// On success, the semaphore is later released by ReleaseFunctionalSynchronization, which
        /// acts only for functional requests. That happens on confirm failure or confirm timeout,
        /// on P3 expiry, at the end of detection, or in Dispose or ResetAndReleaseBlocks, whichever
        /// comes first.
        /// Exceptions are logged and give false.
        /// </summary>
        public bool BlockNewFunctionalRequests(int timeoutMs)
        {
            try
            {
                bool tookReservation = FunctionalSynchronization.WaitOne(timeoutMs, false);
                if (tookReservation)
                {
                    IHaveTheFunctionalSynchronisation = true;
                }
                return tookReservation;
            }
            catch (Exception e)
            {
                log.Both.Fatal(e);
                return false;
            }
        }
        
        public bool BlockNewRequests()
        {
            return BlockNewRequests(BlockNewRequestsTimeoutMs);
        }

        /// <summary>
        /// SendRequest releases this reservation right after handing the bytes to the transport, so
        /// other senders are held back until this request has gone out.
        /// </summary>
        public bool BlockNewRequests(int timeoutMs)
        {
            try
            {
                bool tookReservation = RequestSynchronization.WaitOne(timeoutMs, false);
                if (tookReservation)
                {
                    IHaveTheRequestSynchronization = true;
                }
                return tookReservation;
            }
            catch (Exception e)
            {
                log.Both.Fatal(e);
                return false;
            }
        }

        /// <summary>
        /// Releases the functional reservation before taking the lock. A second call finds the
        /// timers gone and returns. Clearing both transport references makes syncObject fall back
        /// to the private lock afterwards.
        /// </summary>
        public void Dispose()
        {
            ReleaseFunctionalSynchronization();

            lock (syncObject)
            {
                if (IsDisposed)
                {
                    return;
                }
                ResetRequest();
                UnsubscribeNetworkLayerEvents();
                DisposeTimers();
                functionalSynchronization.Close();
                requestSynchronization.Close();
                isIdle.Close();
                networkLayer = null;
                networkLayerProvider = null;
            }
        }

        internal string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The mode flag is read without the lock; each variant takes the lock itself.
        /// </summary>
        public virtual void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (detectionModeOn)
            {
                IndicationDetection(messageType, ai, messageData, length, result, timestamp);
            }
            else
            {
                IndicationNormal(messageType, ai, messageData, length, result, timestamp);
            }
        }

        public virtual void IndicationNormal(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            using (log.Private.Method("Indication"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    // Drops indications while no timer is waiting for a response, such as a late
                    // answer after the request has concluded.
                    if (!P2Timer.IsActive && !P3Timer.IsActive && !NetworkLayerIndicationTimer.IsActive)
                    {
                        return;
                    }

                    if (!ConcernsOurRequest(ai))
                    {
                        return;
                    }

                    // For functional requests, each node counts once per send; any later message
                    // from it is dropped.
                    if (IsFunctionalAndResponseAlreadyReceived(ai.SA))
                    {
                        return;
                    }

                    // Transport failures are handled before the length check, so a failed
                    // indication is retried or forwarded even when its data is short.
                    if (result != Result.Ok)
                    {
                        HandleNetworkLayerIndicationFailure(messageType, ai, messageData, length, result, timestamp);
                        return;
                    }

                    // The message is dropped, but its exception stays in indicationLengthException
                    // and is attached to the timeout reported later.
                    if (!IsIndicationLengthValid(messageData, length))
                    {
                        return;
                    }

                    // Records whether this node's message followed a first frame, because in the
                    // functional case IndicationFFNormal has already restarted P2 for it.
                    bool wasInFirstFrameReceivedList = FirstFrameReceivedPendingNodes.Remove(ai.SA);

                    // IsNegativeResponse requires a length of 3, which keeps the third-byte read
                    // in IsRequestForEnhancedTimeout in range. A negative response with any other
                    // code falls through and is delivered as the final answer.
                    if (IsNegativeResponse(messageData, length))
                    {
                        if (IsRequestForEnhancedTimeout(messageData))
                        {
                            uint nrc78TimeoutMs;
                            // Example with a 5000 ms limit and pending responses every 2000 ms:
                            // the first one stamps StartTime, the ones at 2000 and 4000 ms restart
                            // P2 with P2ClientExt, and the one at 6000 ms ends the request.
                            if (IsNrc78Timeout(ai, out nrc78TimeoutMs))
                            {
                                // The second byte of the negative response is the service it
                                // rejects.
                                Nrc78Timeout(ai, messageData[1], nrc78TimeoutMs); 
                                return;
                            }
                            AddIfNotExsists(ai);
                            P2Timer.Stop();
                            P2Timer.Interval = request.Timing.P2ClientExt;
                            P2Timer.Start(); 
                            return;
                        }
                    }
                    else if (!IsOkResponse(messageData))
                    {
                        // Reached for a message that is neither a matching negative response nor
                        // the positive response to our service; it is ignored and the timers are
                        // left as they are.
                        return;
                    }

                    // Last indication has now arrived.
                    isOneResponseReceived = true;

                    // The node's final answer ends its NRC78 state, which can switch GetP2Timeout
                    // back to P2Client.
                    EnhancedTimeoutPendingNodes.Remove(ai.SA);

                    // A physical request ends on its single final answer, so every response timer
                    // stops.
                    if (IsPhysical())
                    {
                        NetworkLayerIndicationTimer.Stop();

                        // Message received.
                        P2Timer.Stop();
                        P3Timer.Stop();
                    }
                    else if (!wasInFirstFrameReceivedList)
                    {
                        // Functional single-frame answer. P2 restarts as a window for further
                        // nodes while any node has NRC78 pending or positive answers are expected.
                        // With a suppressed answer and nothing pending, P2 stays stopped and P3
                        // alone closes the request. HandleIfFinalTimer reports the end only when
                        // no timer is left.
                        P2Timer.Stop();

                        if (IsAnyEnhancedTimeoutPendingNodes || !IsSuppressPositiveAnswer())
                        {
                            StartP2();
                        }

                        HandleIfFinalTimer();
                    }

                    RememberRespondedNode(ai.SA);

                    IndicationToReceiver(messageType, ai, messageData, length, result, timestamp);

                    // Idle is reported here only if no timer still runs; otherwise the conclusion
                    // comes from a later timer expiry.
                    if (!IsBusy) { ReportHandlerIdle(); }
                }
            }
        }

        private void RememberRespondedNode(ushort sa)
        {
            if (!respondedNodes.Contains(sa))
            {
                respondedNodes.Add(sa);
            }
        }

        /// <summary>
        /// Differs from IndicationNormal in three ways: there is no per-node duplicate check, NRC78
        /// responses are only logged and never extend P2, and the first accepted answer ends
        /// detection at once.
        /// </summary>
        public virtual void IndicationDetection(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            using (log.Private.Method("Indication"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        log.Both.DebugDebug("Disoposed.");
                        return;
                    }

                    if (!P2Timer.IsActive && !P3Timer.IsActive && !NetworkLayerIndicationTimer.IsActive)
                    {
                        log.Both.DebugDebug("No indication expected.");
                        return;
                    }

                    if (!ConcernsOurRequest(ai))
                    {
                        log.Both.DebugDebug("Not for us.");
                        return;
                    }

                    if (result != Result.Ok)
                    {
                        HandleNetworkLayerIndicationFailure(messageType, ai, messageData, length, result, timestamp);
                        return;
                    }

                    if (!IsIndicationLengthValid(messageData, length))
                    {
                        log.Both.DebugDebug("Indication length invalid.");
                        return;
                    }

                    FirstFrameReceivedPendingNodes.Remove(ai.SA);

                    if (IsNegativeResponse(messageData, length))
                    {
                        if (IsRequestForEnhancedTimeout(messageData))
                        {
                            log.Both.DebugDebug("NRC78");
                            return;
                        }
                    }
                    else if (!IsOkResponse(messageData))
                    {
                        log.Both.DebugDebug("Message not for this handler.");
                        return;
                    }

                    // An answer that arrives while a resend is still unconfirmed is ignored, and
                    // the resend period doubles (for example, 100 ms becomes 200 ms), so later
                    // resends come less often.
                    if (NetworkLayerConfirmTimer.IsActive)
                    {
                        log.Private.Debug("Unconfirmed request pending. Ignoring indication.");
                        RepeatRequestTimer.Interval *= 2;
                        return;
                    }

                    // Last indication has now arrived.
                    isOneResponseReceived = true;

                    EnhancedTimeoutPendingNodes.Remove(ai.SA);

                    // The reservation is released and the timers stopped before the receiver sees
                    // the answer, so no resend follows it. HandleFinalTimer then adds no report
                    // for a physical request that expects a positive answer.
                    ReleaseFunctionalSynchronization();
                    StopAllTimers();

                    IndicationToReceiver(messageType, ai, messageData, length, result, timestamp);

                    HandleFinalTimer();

                    ReportHandlerIdle();
                }
            }
        }

        /// <summary>
        /// StartTime is stamped on the first call, so that call returns false unless the limit is
        /// 0. For a functional request while P3 runs, the result is always false, and P3 decides
        /// the end; StartTime is still stamped first. Elapsed time is cast to whole milliseconds.
        /// </summary>
        protected bool IsNrc78Timeout(AI ai, out uint timeoutMs)
        {
            timeoutMs = request.Timing.Nrc78Timeout;
            if (StartTime.Equals(new DateTime()))
            {
                StartTime = DateTime.Now;
            }

            if (ai.TAType == TAType.Functional && P3Timer.IsActive)
            {
                // 15765-2 Page 68, NOTE 2
                return false;
            }

            var elapsedTime = DateTime.Now - StartTime;

            return (uint)elapsedTime.TotalMilliseconds >= timeoutMs;
        }

        private void AddIfNotExsists(AI ai)
        {
            if (!EnhancedTimeoutPendingNodes.Contains(ai.SA))
            {
                EnhancedTimeoutPendingNodes.Add(ai.SA);
            }
        }

        public virtual void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            if (detectionModeOn)
            {
                ConfirmDetection(messageType, ai, result, timestamp, exception);
            }
            else
            {
                ConfirmNormal(messageType, ai, result, timestamp, exception);
            }
        }

        public virtual void ConfirmNormal(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            using (log.Private.Method("Confirm"))
            {
                // Runs before the lock is taken, so a failed functional send frees the functional
                // reservation without waiting; the same checks are repeated under the lock below.
                try
                {
                    // Release as soon as possible if bus error.
                    if (!IsDisposed && this.NetworkLayerConfirmTimer.IsActive && ai.Equals(this.request.AI))
                    {
                        if (result != Result.Ok)
                        {
                            ReleaseFunctionalSynchronization();
                        }
                    }
                }
                catch
                {
                    // Nothing to do if something went wrong.
                }

                lock (this.syncObject)
                {
                    // The baud-rate callback runs for every confirm, even when the handler is
                    // disposed or the confirm belongs to another request.
                    if (confirmTransitionBaudrateIfNeeded != null)
                    {
                        confirmTransitionBaudrateIfNeeded();
                    }

                    if (IsDisposed)
                    {
                        return;
                    }

                    // A confirm counts only while this send's confirm timer runs, which filters
                    // out duplicates and confirms that arrive after a confirm timeout.
                    if (!NetworkLayerConfirmTimer.IsActive)
                    {
                        return;
                    }

                    if (!ai.Equals(request.AI))
                    {
                        return;
                    }

                    NetworkLayerConfirmTimer.Stop();

                    // A failed send is repeated after the P3 timeout while retries remain. After
                    // the last one, the failure is forwarded as a confirm and the request ends
                    // with no timeout report.
                    if (result != Result.Ok)
                    {
                        if(result == Result.BusOff)
                        {
                            IBussOffHandler busOffHandler = (networkLayer != null) ? networkLayer as IBussOffHandler : networkLayerProvider as IBussOffHandler;
                            if (busOffHandler != null)
                            {
                                busOffHandler.ReconnectIfBusOff();
                            }
                        }

                        if (repeatCount < MaxNumberOfRepeats)
                        {
                            RepeatRequest(RepeatReason.ConfirmFailure, GetP3Timeout());
                        }
                        else
                        {
                            ConcludeRequest();
                            ConfirmToReceiver(messageType, ai, result, timestamp, exception);
                            ReportHandlerIdle();
                        }
                    }
                    else
                    {
                        // Which windows open depends on the request: a physical request expecting
                        // a positive answer starts only P2; a functional request without
                        // suppression starts P2 and P3; with suppression only P3 runs.
                        if (!IsSuppressPositiveAnswer())
                        {
                            StartP2();
                        }

                        if (IsFunctionalOrSuppressPositiveAnswer())
                        {
                            StartP3();
                        }

                        ConfirmToReceiver(messageType, ai, result, timestamp, exception);
                    }
                }
            }
        }

        public virtual void ConfirmDetection(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            using (log.Private.Method("Confirm"))
            {
                lock (this.syncObject)
                {
                    if (confirmTransitionBaudrateIfNeeded != null)
                    {
                        confirmTransitionBaudrateIfNeeded();
                    }

                    if (IsDisposed)
                    {
                        return;
                    }

                    // A confirm for any address concludes a detection that was only waiting for a
                    // confirm.
                    if (waitForDetectionConfirm)
                    {
                        ConcludeDetectionTimeout();
                    }

                    if (!ai.Equals(request.AI))
                    {
                        return;
                    }

                    // Confirms count only while both the detection window P2 and a confirm wait
                    // are open.
                    if (!P2Timer.IsActive || !NetworkLayerConfirmTimer.IsActive)
                    {
                        return;
                    }

                    NetworkLayerConfirmTimer.Stop();

                    LastConfirmInDetectionMode = new MessageConfirm(messageType, ai, result, timestamp, exception);

                    // With the break flag, a TimeoutA or BusOff confirm ends detection and
                    // ConcludeDetectionTimeout reports it. In every other case the next resend is
                    // scheduled after RepeatRequestPeriod, even after a failure.
                    if (breakOnTimeoutAOrError && 
                        (result == Result.TimeoutA ||
                        result == Result.BusOff))
                    {
                        ConcludeDetectionTimeout();
                        return;
                    }
                    else
                    {
                        RepeatRequestTimer.Start();
                    }

                    // Without the break flag, a failed confirm is not forwarded here; only a
                    // bus-off reconnect is attempted before the scheduled resend.
                    if (!breakOnTimeoutAOrError && result != Result.Ok) // Detection mode must keep trying unless break flag set.
                    {
                        IBussOffHandler busOffHandler = (networkLayer != null) ? networkLayer as IBussOffHandler : networkLayerProvider as IBussOffHandler;
                        if (busOffHandler != null)
                        {
                            busOffHandler.ReconnectIfBusOff();
                        }
                        return;
                    }

                    if (!isConfirmedToReceiver)
                    {
                        isConfirmedToReceiver = true;
                        ConfirmToReceiver(messageType, ai, result, timestamp, exception);
                    }
                }
            }
        }

        public virtual void IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            if (detectionModeOn)
            {
                IndicationFFDetection(messageType, ai, length, timestamp);
            }
            else
            {
                IndicationFFNormal(messageType, ai, length, timestamp);
            }
        }

        public virtual void IndicationFFNormal(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            using (log.Private.Method("IndicationFF"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    // A first frame is accepted only while P2 runs; unlike a complete indication,
                    // one that arrives while only P3 runs is dropped.
                    if (!P2Timer.IsActive)
                    {
                        return;
                    }

                    if (!ConcernsOurRequest(ai))
                    {
                        return;
                    }

                    if (IsFunctionalAndResponseAlreadyReceived(ai.SA))
                    {
                        return;
                    }

                    // P2 stops because the node is now answering. The node leaves the NRC78 state
                    // and is tracked until its complete message arrives.
                    P2Timer.Stop();
                    // So we don't stop P2 on Indication. Since P2 may have been started because of this indication.
                    EnhancedTimeoutPendingNodes.Remove(ai.SA);
                    FirstFrameReceivedPendingNodes.Add(ai.SA);

                    // For a physical request, the rest of the message gets 10000 ms plus the
                    // announced length (100 bytes gives 10100 ms). For a functional request, P2
                    // restarts as the window for other nodes, under the same rule as in
                    // IndicationNormal.
                    if (IsPhysical())
                    {
                        NetworkLayerIndicationTimer.Interval = GetFFToIndicationTimeout((int) length);
                        NetworkLayerIndicationTimer.Start();
                    }
                    else if (IsAnyEnhancedTimeoutPendingNodes || !IsSuppressPositiveAnswer())
                    {
                        StartP2();
                    }

                    IndicationFFToReceiver(messageType, ai, length, timestamp);
                }
            }
        }

        /// <summary>
        /// Never true for physical requests; each dropped message is logged.
        /// </summary>
        private bool IsFunctionalAndResponseAlreadyReceived(ushort sa)
        {
            bool functionalAndResponseAlreadyReceived = (request.AI.TAType == TAType.Functional) && respondedNodes.Contains(sa);
            if (functionalAndResponseAlreadyReceived)
            {
                log.Private.Debug("Indication ignored since response already received from 0x{0:X2}.", sa);
            }
            return functionalAndResponseAlreadyReceived;
        }

        /// <summary>
        /// Records the node and forwards the first frame without changing any timer, so P2 still
        /// bounds the detection window.
        /// </summary>
        public virtual void IndicationFFDetection(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            using (log.Private.Method("IndicationFF"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    if (!P2Timer.IsActive)
                    {
                        return;
                    }

                    if (!ConcernsOurRequest(ai))
                    {
                        return;
                    }

                    EnhancedTimeoutPendingNodes.Remove(ai.SA);
                    FirstFrameReceivedPendingNodes.Add(ai.SA);

                    IndicationFFToReceiver(messageType, ai, length, timestamp);
                }
            }
        }

        public void Timeout(TimeoutType reason, AI ai, Exception exceptionObject)
        {
            throw new Exception("This method should not be called.");
        }

        /// <summary>
        /// Runs the timer's expiry now if it is active, under the lock.
        /// </summary>
        internal void FireIfActive(TimingTimer timer)
        {
            lock (this.syncObject)
            {
                if (timer.IsActive)
                {
                    timer.Fire();
                }
            }
        }

        /// <summary>
        /// Same as FireIfActive, but stops the timer before firing it.
        /// </summary>
        internal void FireAndStopIfActive(TimingTimer timer)
        {
            lock (this.syncObject)
            {
                if (timer.IsActive)
                {
                    timer.Stop();
                    timer.Fire();
                }
            }
        }

        /// <summary>
        /// Same check as FireIfActive, but takes no lock.
        /// </summary>
        internal void FireIfActiveUnsafe(TimingTimer timer)
        {
            if (timer.IsActive)
            {
                timer.Fire();
            }
        }

        /// <summary>
        /// A first frame announcing 100 bytes gives 10000 + 100 = 10100 ms.
        /// </summary>
        internal static int GetFFToIndicationTimeout(int messageLength)
        {
            return FFIndicationToIndicationTimeout + messageLength;
        }

        /// <summary>
        /// numberOfFrames is (messageLength - 6) / 7 rounded up, and every counted frame after the
        /// first adds 13970 / 100 ms in integer arithmetic. Examples: up to 7 bytes gives 0 frames
        /// and 10000 ms; 8 bytes gives 1 frame and 10000 ms; 20 bytes gives 2 frames, a margin of
        /// 139 and 10139 ms; 100 bytes gives 14 frames, a margin of 1816 and 11816 ms.
        /// </summary>
        internal static int GetRequestToConfirmTimeout(uint messageLength)
        {
            const uint protocolMarginPerFrame = 13970;

            var numberOfFrames = 0u;
            if (messageLength > 7)
            {
                numberOfFrames = 1 + ((messageLength - 6 - 1) / 7);
            }

            // Do this so a statement like this one: (messageLength - 6) / 7 is rounded up.

            var protocolMargin = 0;
            if (numberOfFrames > 1)
            {
                protocolMargin = (int)((protocolMarginPerFrame * (numberOfFrames - 1)) / 100);
            }

            return RequestToConfirmBaseTimeout + protocolMargin;
        }
        
        /// <summary>
        /// Every handler built on the same provider shares one lock, so their callbacks and timer
        /// handlers run one at a time. After Dispose clears the provider, the private lock is
        /// returned instead.
        /// </summary>
        internal object syncObject
        {
            get
            {
                if (networkLayerProvider != null)
                {
                    return networkLayerProvider.syncObject;
                }
                return _syncObject;
            }
        }

        /// <summary>
        /// Taken from the request timing. With 0, a failed confirm, a failed indication or a
        /// physical P2 expiry ends the request without a resend.
        /// </summary>
        private int MaxNumberOfRepeats
        {
            get { return request.Timing.Retries; }
        }

        /// <summary>
        /// Adds the margin to the P3 timeout for the request type; with P3 at 5000 ms the wait is
        /// 2000 + 5000 = 7000 ms.
        /// </summary>
        internal int BlockNewRequestsTimeoutMs
        {
            get { return BlockNewRequestsTimeoutMarginMs + GetP3Timeout(); }
        }

        internal LoggingSemaphore FunctionalSynchronization
        {
            get
            {
                if (networkLayerProvider != null)
                {
                    return networkLayerProvider.FunctionalSynchronization;
                }
                return functionalSynchronization;
            }
        }

        internal LoggingSemaphore RequestSynchronization
        {
            get
            {
                if (networkLayerProvider != null)
                {
                    return networkLayerProvider.RequestSynchronization;
                }
                return requestSynchronization;
            }
        }

        internal bool IsDetectionModeOn
        {
            get
            {
                return detectionModeOn;
            }
        }

        /// <summary>
        /// The asserts run before any state changes. Suppression needs at least two bytes, because
        /// SendRequest sets a bit in the second byte.
        /// </summary>
        private void BeginRequest()
        {
            Check.NotNull.Assert(log, request, "Request is null.");
            Check.Assert(log, request.Length != 0, "Request length is 0.");

            if (request.SuppressPositiveAnswer)
            {
                Check.Assert(log, request.Length > 1, "SuppressPositiveAnswer set but request too short.");
            }

            log.Private.DebugDebug("Request BUSY.");

            repeatCount = 0;
            repeatReason = RepeatReason.None;
            indicationLengthException = null;
            // From here until ReportHandlerIdle, WaitForIdle blocks.
            isIdle.Reset();
        }

        /// <summary>
        /// Ending a request only clears the pending lists; stopping the timers is left to the
        /// caller.
        /// </summary>
        private void ConcludeRequest()
        {
            ClearPendingLists();
        }

        private void ReportHandlerIdle()
        {
            log.Private.DebugDebug("Request IDLE.");
            if (HandlerIdle != null) { HandlerIdle(this); }
            isIdle.Set();
        }

        private void ClearPendingLists()
        {
            EnhancedTimeoutPendingNodes.Clear();
            FirstFrameReceivedPendingNodes.Clear();
        }

        private void StopAllTimers()
        {
            P2Timer.Stop();
            P3Timer.Stop();
            NetworkLayerConfirmTimer.Stop();
            NetworkLayerIndicationTimer.Stop();
            RepeatRequestTimer.Stop();
        }

        /// <summary>
        /// In detection mode, only a send with P2 stopped arms P2 as the overall window, along with
        /// the resend period and the confirm timer; resends from RepeatRequestDetectionTimeout do
        /// not pass through here. Normal mode arms only the confirm timer, and P2 and P3 wait for
        /// the confirm.
        /// </summary>
        private void PrepareForSendRequest(uint messageLength)
        {
            isOneResponseReceived = false;

            respondedNodes.Clear();

            if (this.detectionModeOn)
            {
                if (!P2Timer.IsActive)
                {
                    P2Timer.Interval = request.Timing.P2Client;
                    RepeatRequestTimer.Interval = request.Timing.DetectionMode.RepeatRequestPeriod;
                    P2Timer.Start();
                    NetworkLayerConfirmTimer.Interval = GetRequestToConfirmTimeout(messageLength);
                    NetworkLayerConfirmTimer.Start();
                }
            }
            else
            {
                NetworkLayerConfirmTimer.Interval = GetRequestToConfirmTimeout(messageLength);
                NetworkLayerConfirmTimer.Start();
            }
        }

        private bool SendRequest(LinkControlType? linkControlType)
        {
            lock (syncObject)
            {
                // Refuses to send while any timer runs; both StartRequest and normal-mode repeats
                // pass through this check.
                if (!AreAllTimersStopped())
                {
                    return false;
                }

                if (checkForTransitionBaudrateAndConfirmation != null)
                {
                    checkForTransitionBaudrateAndConfirmation(linkControlType);
                }

                // The confirm timer is armed before the bytes go out, so a confirm delivered
                // during the send already finds it active; ConfirmNormal ignores confirms that
                // arrive while it is stopped.
                PrepareForSendRequest(request.Length);

                // The bit is ORed into the request's own buffer, so it stays set for every repeat.
                if (this.request.SuppressPositiveAnswer)
                {
                    /*
                     *   Set SPA (Suppress Positive Answer) bit
                     */
                    this.request.MessageData[1] |= 0x80;
                }

                lock (syncObject)
                {
                    SendNetworkLayerRequest();
                }

                // The request reservation ends once the send has been handed over, not when the
                // answer arrives.
                ReleaseRequestSynchronization();
                return true;
            }
        }

        private void SendNetworkLayerRequest()
        {
            if (networkLayer != null)
            {
                networkLayer.USData.Request(request.MessageType, request.AI, request.MessageData, request.Length);
            }
            else
            {
                networkLayerProvider.SendRequest(request.MessageType, request.AI, request.MessageData, request.Length);
            }
        }

        /// <summary>
        /// Each timer is given syncObject, so this must run after networkLayerProvider has been
        /// set.
        /// </summary>
        private void CreateTimers()
        {
            P2Timer = new TimingTimer(P2Timeout, "P2", syncObject);
            P3Timer = new TimingTimer(P3Timeout, "P3", syncObject);
            NetworkLayerConfirmTimer = new TimingTimer(NetworkLayerConfirmTimeout, "Network Layer Confirm", syncObject);
            NetworkLayerIndicationTimer = new TimingTimer(NetworkLayerIndicationTimeout, "Network Layer Indication", syncObject);
            RepeatRequestTimer = new TimingTimer(RepeatRequestTimeout, "Resend Request", syncObject);
        }

        private void SubscribeNetworkLayerEvents(ICommunicationServices networkLayer)
        {
            Check.NotNull.Require(log, networkLayer, "networkLayer");
            RegisterNetworkLayerEvents();
        }

        private void UnsubscribeNetworkLayerEvents()
        {
            if (networkLayer != null)
            {
                UnregisterNetworkLayerEvents();
            }
        }

        /// <summary>
        /// Disposal is marked by P2Timer being null, which every callback checks under the lock
        /// before using the timers.
        /// </summary>
        private bool IsDisposed
        {
            get { return (P2Timer == null); }
        }

        private void DisposeTimers()
        {
            if (P2Timer != null)
            {
                P2Timer.Dispose();
                P2Timer = null;
                P3Timer.Dispose();
                P3Timer = null;
                NetworkLayerConfirmTimer.Dispose();
                NetworkLayerConfirmTimer = null;
                NetworkLayerIndicationTimer.Dispose();
                NetworkLayerIndicationTimer = null;
                RepeatRequestTimer.Dispose();
                RepeatRequestTimer = null;
            }
        }

        private void RegisterNetworkLayerEvents()
        {
            networkLayer.USData.Confirm += Confirm;
            networkLayer.USData.Indication += Indication;
            networkLayer.USDataFF.Indication += IndicationFF;
        }

        private void UnregisterNetworkLayerEvents()
        {
            networkLayer.USData.Confirm -= Confirm;
            networkLayer.USData.Indication -= Indication;
            networkLayer.USDataFF.Indication -= IndicationFF;
        }

        private void NetworkLayerConfirmTimeout(object o)
        {
            if (detectionModeOn)
            {
                NetworkLayerConfirmDetectionTimeout(o);
            }
            else
            {
                NetworkLayerConfirmNormalTimeout(o);
            }
        }

        private void NetworkLayerConfirmNormalTimeout(object o)
        {
            using (log.Private.Method("NetworkLayerConfirmTimeout"))
            {
                // Released before the lock, as in ConfirmNormal. A missing confirm is never
                // retried: while P2 is not running, the receiver gets NoNetLayerConfirmation with
                // any transport read error over the confirm window.
                ReleaseFunctionalSynchronization();
                IBussOffHandler busOffHandler = null;
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    if (!P2Timer.IsActive)
                    {
                        Exception exception = GetReadError(GetRequestToConfirmTimeout(request.Length));
                        TimeoutToReceiver(TimeoutType.NoNetLayerConfirmation, request.AI, exception);
                        ReportHandlerIdle();
                    }
                }

                // The bus-off reconnect runs after the lock has been released.
                busOffHandler = (networkLayer != null) ? networkLayer as IBussOffHandler : networkLayerProvider as IBussOffHandler;
                if (busOffHandler != null)
                {
                    busOffHandler.ReconnectIfBusOff();
                }
            }
        }

        /// <summary>
        /// In detection mode a missing confirm is not reported by itself. It concludes only a
        /// detection that was already waiting for it, then tries a bus-off reconnect, and resends
        /// at once if P2 is still running.
        /// </summary>
        private void NetworkLayerConfirmDetectionTimeout(object o)
        {
            using (log.Private.Method("NetworkLayerConfirmDetectionTimeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    if (waitForDetectionConfirm)
                    {
                        ConcludeDetectionTimeout();
                    }

                    IBussOffHandler busOffHandler = (networkLayer != null) ? networkLayer as IBussOffHandler : networkLayerProvider as IBussOffHandler;
                    if (busOffHandler != null)
                    {
                        busOffHandler.ReconnectIfBusOff();
                    }

                    if (P2Timer.IsActive)
                    {
                        RepeatRequestDetectionTimeout(null);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the confirm timer and reports the failed reservation as a Reservation timeout.
        /// </summary>
        private void ReserveToSendTimeout()
        {
            this.NetworkLayerConfirmTimer.Stop();

            Exception exception = log.Private.Error(new Exception("Failed to reserve request handler."));
            this.TimeoutToReceiver(TimeoutType.Reservation, this.request.AI, exception);
            ReportHandlerIdle();
        }

        /// <summary>
        /// si is the service byte from the negative response. The timeout is reported with the
        /// request's AI, while the exception carries the AI of the node that kept answering with
        /// pending responses.
        /// </summary>
        private void Nrc78Timeout(AI ai, byte si, uint timeoutMs)
        {
            StopAllTimers();
            ClearPendingLists();

            Exception exception = new Nrc78TimeoutException(ai, (ServiceIdentifier)si, timeoutMs);
            this.TimeoutToReceiver(TimeoutType.Nrc78Timeout, this.request.AI, exception);

            ReportHandlerIdle();
        }

        /// <summary>
        /// Acts only for functional requests, and only when this handler took the reservation; any
        /// exception is swallowed.
        /// </summary>
        private void ReleaseFunctionalSynchronization()
        {
            try
            {
                if (IsFunctional() && FunctionalSynchronization != null && IHaveTheFunctionalSynchronisation)
                {
                    IHaveTheFunctionalSynchronisation = false;
                    FunctionalSynchronization.Release();
                }
            }
            catch
            {
            }
        }

        private void ReleaseRequestSynchronization()
        {
            try
            {
                if (this.IHaveTheRequestSynchronization)
                {
                    this.IHaveTheRequestSynchronization = false;
                    RequestSynchronization.Release();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Asks the transport for a read error covering timeInterval plus 100 ms (a 10000 ms wait
        /// gives 10100). Returns null when the transport offers no IReadErrorable.
        /// </summary>
        private Exception GetReadError(int timeInterval)
        {
            IReadErrorable receiver;
            if (networkLayer != null)
            {
                receiver = networkLayer as IReadErrorable;
            }
            else
            {
                receiver = networkLayerProvider.ReadErrorable;
            }

            if (receiver != null)
            {
                return receiver.GetReadError((uint)(timeInterval + 100));
            }

            return null;
        }

        private void RepeatRequestTimeout(object o)
        {
            if (detectionModeOn)
            {
                RepeatRequestDetectionTimeout(o);
            }
            else
            {
                RepeatRequestNormalTimeout(o);
            }
        }

        /// <summary>
        /// The repeat is counted before sending, so the next comparison with MaxNumberOfRepeats
        /// includes it. SendRequest runs the full path again: the baud-rate delegate and the
        /// confirm timer. The request reservation was released after the first send, so a repeat
        /// releases nothing.
        /// </summary>
        private void RepeatRequestNormalTimeout(object o)
        {
            using (log.Private.Method("RepeatRequestTimeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    repeatCount++;
                    log.Private.State("Repeat request. Reason: {0}.", repeatReason);
                    Statistics.IncrementNumberOfResends();
                    if (!SendRequest(null))
                    {
                        log.Private.Fatal(new InvalidOperationException("Handler unexpectedly BUSY when trying to repeat request."));
                    }
                }
            }
        }

        /// <summary>
        /// Resends without BeginRequest or PrepareForSendRequest, so the confirm timer restarts
        /// with its last interval and the repeat counter is untouched. Does nothing once detection
        /// has concluded and every timer has stopped.
        /// </summary>
        private void RepeatRequestDetectionTimeout(object state)
        {
            lock (this.syncObject)
            {
                if (AreAllTimersStopped())
                {
                    return;
                }

                SendNetworkLayerRequest();
                NetworkLayerConfirmTimer.Start();
            }
        }

        private void NetworkLayerIndicationTimeout(object o)
        {
            if (detectionModeOn)
            {
                NetworkLayerIndicationDetectionTimeout(o);
            }
            else
            {
                NetworkLayerIndicationNormalTimeout(o);
            }
        }

        /// <summary>
        /// After a first frame of a physical request without suppression, no other timer normally
        /// runs, so HandleIfFinalTimer reports NobodyTransmittingFrames.
        /// </summary>
        private void NetworkLayerIndicationNormalTimeout(object o)
        {
            using (log.Private.Method("NetworkLayerIndicationTimeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    HandleIfFinalTimer();
                }
            }
        }

        /// <summary>
        /// Calls HandleFinalTimer directly, without checking whether other timers still run.
        /// </summary>
        private void NetworkLayerIndicationDetectionTimeout(object o)
        {
            using (log.Private.Method("NetworkLayerIndicationTimeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    HandleFinalTimer();
                }
            }
        }

        private void P2Timeout(object o)
        {
            if (detectionModeOn)
            {
                P2DetectionTimeout(o);
            }
            else
            {
                P2NormalTimeout(o);
            }
        }

        /// <summary>
        /// Only physical requests retry on silence: first a bus-off reconnect is attempted, then
        /// the resend is scheduled at once with interval 0. A functional P2 expiry only checks
        /// whether P3 has also ended.
        /// </summary>
        private void P2NormalTimeout(object o)
        {
            using (log.Private.Method("P2Timeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    if (this.request.AI.TAType == TAType.Physical)
                    {
                        IBussOffHandler busOffHandler = (networkLayer != null) ? networkLayer as IBussOffHandler : networkLayerProvider as IBussOffHandler;
                        if (busOffHandler != null)
                        {
                            busOffHandler.ReconnectIfBusOff();
                        }

                        if (repeatCount < MaxNumberOfRepeats)
                        {
                            this.RepeatRequest(RepeatReason.P2Timeout, 0);
                            return;
                        }
                    }

                    HandleIfFinalTimer();
                }
            }
        }

        private void P2DetectionTimeout(object state)
        {
            using (log.Private.Method("P2DetectionTimeout"))
            {
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    if (this.NetworkLayerConfirmTimer.IsActive)
                    {
                        waitForDetectionConfirm = true;
                        return;
                    }

                    // Reached when no confirm is outstanding, so detection ends now.
                    ConcludeDetectionTimeout();
                }
            }
        }

        /// <summary>
        /// Picks a single report. If no confirm was ever received, it reports
        /// NoNetLayerConfirmation with a read error over the P2 interval. A failed last confirm is
        /// forwarded as that confirm. A successful send that got no answer gives Application for a
        /// physical request, carrying any stored length error, and P2Timeout for a functional one.
        /// </summary>
        private void ConcludeDetectionTimeout()
        {
            ReleaseFunctionalSynchronization();
            this.StopAllTimers();
            ConcludeRequest();

            if (LastConfirmInDetectionMode == null)
            {
                Exception exception = GetReadError(P2Timer.Interval);
                TimeoutToReceiver(TimeoutType.NoNetLayerConfirmation, request.AI, exception);
            }
            else if (LastConfirmInDetectionMode.Result != Result.Ok)
            {
                ConfirmToReceiver(this.LastConfirmInDetectionMode.MessageType, this.LastConfirmInDetectionMode.Ai,
                    this.LastConfirmInDetectionMode.Result, this.LastConfirmInDetectionMode.Timestamp,
                    this.LastConfirmInDetectionMode.Exception);
            }
            else if (IsPhysical())
            {
                TimeoutToReceiver(TimeoutType.Application, this.request.AI, this.indicationLengthException);
            }
            else
            {
                TimeoutToReceiver(TimeoutType.P2Timeout, this.request.AI, null);
            }
            ReportHandlerIdle();

            waitForDetectionConfirm = false;
        }

        /// <summary>
        /// An interval of 0 means an immediate resend; the resend itself happens when
        /// RepeatRequestTimer expires.
        /// </summary>
        private void RepeatRequest(RepeatReason repeatReason, int interval)
        {
            this.repeatReason = repeatReason;
            RepeatRequestTimer.Interval = interval;
            RepeatRequestTimer.Start();
        }

        private bool IsPhysicalResponseWanted()
        {
            return request.AI.TAType == TAType.Physical && !request.SuppressPositiveAnswer;
        }

        /// <summary>
        /// The functional reservation ends with P3, released before the lock is taken; the request
        /// itself ends only if P2 has also stopped.
        /// </summary>
        private void P3Timeout(object o)
        {
            using (log.Private.Method("P3Timeout"))
            {
                ReleaseFunctionalSynchronization();
                
                lock (this.syncObject)
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    HandleIfFinalTimer();
                }
            }
        }
        
        /// <summary>
        /// Concludes only after the last timer has stopped, so whichever of P2, P3 or the
        /// indication timer ends last produces the report.
        /// </summary>
        private void HandleIfFinalTimer()
        {
            if (AreAllTimersStopped())
            {
                HandleFinalTimer();
            }
        }
        
        /// <summary>
        /// A physical request that wanted an answer and got one gets no report, and idle is not
        /// signalled here. Otherwise the checks run in order: an unfinished multi-frame message
        /// comes before an NRC78 wait, which comes before a missing physical answer. When none of
        /// these applies, the request ends with a P2Timeout carrying no exception, with or without
        /// responses.
        /// </summary>
        private void HandleFinalTimer()
        {
            if (IsPhysicalResponseWanted())
            {
                if (this.isOneResponseReceived)
                {
                    // Response received, don't report P2 timeout.
                    return;
                }
            }

            if (IsAnyFirstFrameReceivedPendingNodes)
            {
                ConcludeRequest();
                TimeoutToReceiver(TimeoutType.NobodyTransmittingFrames, request.AI, GetError(FFIndicationToIndicationTimeout));
                ReportHandlerIdle();
            }
            else if (IsAnyEnhancedTimeoutPendingNodes)
            {
                ConcludeRequest();
                TimeoutToReceiver(TimeoutType.Application, request.AI, GetError(GetP2Timeout()));
                ReportHandlerIdle();
            }
            else if (IsPhysicalResponseWanted())
            {
                ConcludeRequest();
                TimeoutToReceiver(TimeoutType.Application, request.AI, GetError(GetP2Timeout()));
                ReportHandlerIdle();
            }
            else
            {
                ConcludeRequest();
                TimeoutToReceiver(TimeoutType.P2Timeout, request.AI, null);
                ReportHandlerIdle();
            }
        }

        /// <summary>
        /// A stored length or format error takes precedence over a transport read error.
        /// </summary>
        private Exception GetError(int timeout)
        {
            if (indicationLengthException != null)
            {
                return indicationLengthException;
            }
            return GetReadError(timeout);
        }

        /// <summary>
        /// These four forwarders drop the report when no receiver is set.
        /// </summary>
        private void ConfirmToReceiver(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            if (receiver != null)
            {
                receiver.Confirm(messageType, ai, result, timestamp, exception);
            }
        }

        private void IndicationToReceiver(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (receiver != null)
            {
                receiver.Indication(messageType, ai, messageData, length, result, timestamp);
            }
        }

        private void IndicationFFToReceiver(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            if (receiver != null)
            {
                receiver.IndicationFF(messageType, ai, length, timestamp);
            }
        }

        private void TimeoutToReceiver(TimeoutType timeoutType, AI ai, Exception exception)
        {
            if (receiver != null)
            {
                receiver.Timeout(timeoutType, ai, exception);
            }
        }

        internal bool AreAllTimersStopped()
        {
            return !P2Timer.IsActive &&
                   !P3Timer.IsActive &&
                   !NetworkLayerConfirmTimer.IsActive &&
                   !NetworkLayerIndicationTimer.IsActive &&
                   !RepeatRequestTimer.IsActive;
        }

        internal MessageRequest Request
        {
            get
            {
                return this.request;
            }
        }
        
        private bool IsAnyEnhancedTimeoutPendingNodes
        {
            get { return EnhancedTimeoutPendingNodes.Count > 0; }
        }

        private bool IsAnyFirstFrameReceivedPendingNodes
        {
            get { return FirstFrameReceivedPendingNodes.Count > 0; }
        }

        /// <summary>
        /// Compares against the request's first byte plus 0x40 in byte arithmetic, so 0x22 gives
        /// 0x62; values from 0xC0 upward wrap around, with 0xC0 giving 0x00.
        /// </summary>
        private bool IsOkResponse(byte[] messageData)
        {
            /*
             *  Check if Service Identifier is correct
             */
            byte positiveResponseServiceId = (byte)(request.MessageData[0] + 0x40);

            return messageData[0] == positiveResponseServiceId;
        }

        /// <summary>
        /// Counts as negative only when the first byte is 0x7F, the length is 3 and the second byte
        /// equals the request's first byte. A 0x7F message for another service returns false and is
        /// passed on to the positive-response check. A failed length check lands in the catch,
        /// stores its exception and returns false.
        /// </summary>
        private bool IsNegativeResponse(byte[] messageData, uint length)
        {
            try
            {
                var isNegativeResponse = (messageData[0] == 0x7F);

                if (isNegativeResponse)
                {
                    /*
                     *   Each negative response has a length of 3.
                     */
                    Check.Require(log, length == 3, "length", "Valid length for negative response: 3.");

                    byte serviceIdentifier = request.MessageData[0];
                    isNegativeResponse = (messageData[1] == serviceIdentifier);
                }

                return isNegativeResponse;
            }
            catch (Exception exception)
            {
                indicationLengthException = exception;
                return false;
            }
        }

        /// <summary>
        /// Accepts 1 to 4095 bytes and requires the array to hold at least length bytes; on
        /// success, any earlier stored error is cleared.
        /// </summary>
        private bool IsIndicationLengthValid(byte[] messageData, uint length)
        {
            try
            {
                Check.InRange.Require(log, length > 0 && length < 4096, "length", length, "Valid indication length is: 1-4095."); /*   ISO15765 2004-2, section 9.3   */
                Check.Require(log, messageData.Length >= length, "messageData", "Actual data is shorter than length.");
                indicationLengthException = null;
            }
            catch (Exception exception)
            {
                indicationLengthException = exception;
                return false;
            }

            return true;
        }

        private bool IsFunctionalOrSuppressPositiveAnswer()
        {
            return request.AI.TAType == TAType.Functional || request.SuppressPositiveAnswer;
        }

        private bool IsSuppressPositiveAnswer()
        {
            return request.SuppressPositiveAnswer;
        }
        
        private bool IsFunctional()
        {
            return request.AI.TAType == TAType.Functional;
        }

        private bool IsPhysical()
        {
            return request.AI.TAType == TAType.Physical;
        }

        /// <summary>
        /// P2ClientExt replaces P2Client while any node has NRC78 pending.
        /// </summary>
        private int GetP2Timeout()
        {
            if (!IsAnyEnhancedTimeoutPendingNodes)
            {
                return request.Timing.P2Client;
            }
            return request.Timing.P2ClientExt;
        }

        internal int GetP3Timeout()
        {
            if (!IsFunctional())
            {
                return request.Timing.P3CanPhysical;
            }
            return request.Timing.P3CanFunctional;
        }

        private void StartP2()
        {
            P2Timer.Interval = GetP2Timeout();
            P2Timer.Start();
        }

        private void StartP3()
        {
            P3Timer.Interval = GetP3Timeout();
            P3Timer.Start();
        }

        private static bool IsRequestForEnhancedTimeout(byte[] messageData)
        {
            /*
             *        Sequence NRC dec 120/hex 78 is extended timeout transmitted by control unit.
             */
            return messageData[2] == 0x78;
        }

        /// <summary>
        /// The longest interval among the running P2 and P3 timers, or 0 if neither runs.
        /// </summary>
        private int GetMaxActiveP2OrP3()
        {
            int maxActiveP2OrP3 = 0;
            
            if (P2Timer.IsActive)
            {
                maxActiveP2OrP3 = P2Timer.Interval;
            }
            
            if (P3Timer.IsActive && (P3Timer.Interval > maxActiveP2OrP3))
            {
                maxActiveP2OrP3 = P3Timer.Interval;
            }

            return maxActiveP2OrP3;
        }

        private void HandleNetworkLayerIndicationFailure(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (detectionModeOn)
            {
                HandleNetworkLayerIndicationFailureDetection(messageType, ai, messageData, length, result, timestamp);
            }
            else
            {
                HandleNetworkLayerIndicationFailureNormal(messageType, ai, messageData, length, result, timestamp);
            }
        }

        /// <summary>
        /// In detection mode, a failed indication only clears the pending nodes; resending
        /// continues.
        /// </summary>
        private void HandleNetworkLayerIndicationFailureDetection(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            ClearPendingLists();
        }

        /// <summary>
        /// The wait is read before StopAllTimers, because GetMaxActiveP2OrP3 counts only running
        /// timers. A functional request with P2 at 50 ms and P3 at 5000 ms, both running, waits
        /// 5000 ms before resending; a physical request resends at once. With no retries left, the
        /// failed indication itself is forwarded as the final result.
        /// </summary>
        private void HandleNetworkLayerIndicationFailureNormal(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            if (repeatCount < MaxNumberOfRepeats)
            {
                int waitTimeout = 0;

                /*
                 *  Keep some delay if functional...
                 */
                if (request.AI.TAType == TAType.Functional)
                {
                    /*
                     *  Try to let ongoing talks be finished before repeat.
                     */
                    waitTimeout = GetMaxActiveP2OrP3();
                }

                StopAllTimers();
                ClearPendingLists();
                RepeatRequest(RepeatReason.IndicationFailure, waitTimeout);
                
                return;
            }

            
            StopAllTimers();
            ConcludeRequest();

            IndicationToReceiver(messageType, ai, messageData, length, result, timestamp);
            ReportHandlerIdle();
        }

        /// <summary>
        /// Example: a physical request from 0xF1 to 0x10 accepts only messages with TA 0xF1 and SA
        /// 0x10, while a functional request from 0xF1 accepts any SA addressed to 0xF1.
        /// </summary>
        private bool ConcernsOurRequest(AI ai)
        {
            /*
             *      Source of Response = Target of Request
             */
            if (ai.TA == request.AI.SA)
            {
                if (request.AI.TAType != TAType.Functional)
                {
                    /*
                     *         Target of Response = Source of Request (for functional requests, any source goes)
                     */
                    return ai.SA == request.AI.TA;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts the resends made by RepeatRequestNormalTimeout; Clone returns a separate snapshot
        /// of that count.
        /// </summary>
        internal class ChannelStatistics : IIso15765ChannelStatistics
        {
            internal ChannelStatistics()
            {
                this.NumberOfResends = 0;
            }

            internal ChannelStatistics(ChannelStatistics other)
            {
                this.NumberOfResends = other.NumberOfResends;
            }

            IIso15765ChannelStatistics IIso15765ChannelStatistics.Clone()
            {
                return this.Clone();
            }
            
            public ChannelStatistics Clone()
            {
                return new ChannelStatistics(this);
            }

            public long NumberOfResends { get; private set; }
            
            public void IncrementNumberOfResends()
            {
                this.NumberOfResends++;
            }
        }
        
        /// <summary>
        /// Available means the handler has been started and no timer is running.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Handler {0}, Available: {1}", request.AI, (IsStarted && (!IsBusy)));
        }
    }
}
