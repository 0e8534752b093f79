/*
 * Keeps one coordinator per network layer handler in a static registry and sits between that
 * handler's USData events and per-address request handlers. Callers get a handler through
 * GetRequestHandler: the agencies queue must first grant the channel, then under the shared lock a
 * functional or physical handler is created or reused and blocked for the new request. Functional
 * and physical traffic exclude each other: a functional handler is refused while any physical
 * handler is busy, and the reverse. Incoming indications and confirms are routed to session
 * handling first and then to the matching handler. A separate session functional handler can be
 * reserved, which stops new ordinary functional requests while it is held.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Checking;
    using CommunicationBroking;
    using Communication.Iso14229.ApplicationLayer;
    using Communication.Iso15765.ApplicationLayer;
    using Communication.Iso15765.NetworkLayer;
    using Error;
    using Handlers.ApplicationLayerBase;
    using Handlers.Common;
    using Logging;
    using Tea2Plus;
    using Tea2Plus.Sessions;
    using Utilities;
    using IConnection = Communication.IConnection;
    using SessionTarget = Communication.Iso15765.ApplicationLayer.SessionTarget;

    /// <summary>
    /// Coordinator for the application layer ISO 15765 communication.
    /// </summary>
    internal class TorronixCoordinator : ICoordinator, IDisposable, INetworkLayerProvider, IReservable, ISessionRequestHandlerProvider, IIso15765Statisticable, IBussOffHandler
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(TorronixCoordinator));

        /// <summary>
        /// One handler per physical target address, keyed by the TA of the first request to that
        /// address. Entries are only added, in CreatePhysicalHandler, so later requests to the same
        /// address reuse the handler.
        /// </summary>
        private readonly Dictionary<ushort, PhysicalRequestHandler> physicalHandlers = new Dictionary<ushort, PhysicalRequestHandler>();
        /// <summary>
        /// Static registry with one coordinator per network layer handler. The constructor adds to
        /// it and Dispose removes from it, so after disposal GetInstace builds a fresh coordinator.
        /// </summary>
        private static readonly IDictionary<ICommunicationServices, TorronixCoordinator> coordinators = new Dictionary<ICommunicationServices, TorronixCoordinator>();

        /// <summary>
        /// Pause hook for Indication: EnterAndWait and Leave surround the read of
        /// sessionFunctionalHandler while the lock is held.
        /// </summary>
        internal ExecutionControl IndicationControl = new ExecutionControl();
        /// <summary>
        /// Optional hook. When it is set, GetRequestHandler calls WaitToContinue just after taking
        /// the lock, so whoever controls it can hold that caller, and every other caller, at the
        /// lock.
        /// </summary>
        internal IExecutionControl GetRequestHandlerEnteredSyncLock;

        internal readonly ICommunicationServices networkLayer;
        internal readonly IDiagnosticServices appLayer;

        /// <summary>
        /// Shared functional handler. It is created on the first functional request or session
        /// reservation and kept until Dispose.
        /// </summary>
        private FunctionalRequestHandler functionalHandler;

        /// <summary>
        /// The separate functional request handler used in the session manager.
        /// </summary>
        private FunctionalRequestHandler sessionFunctionalHandler;

        /// <summary>
        /// Cleared by Dispose. Indication checks it for null before use.
        /// </summary>
        internal SessionHandling sessionHandling;

        private TimingParameters defaultTiming = new TimingParameters(true);
        private bool automaticSessionHandling = true;
        private bool automaticFlowControl = true;

        /// <summary>
        /// Binary semaphore with one slot, exposed to handlers through FunctionalSynchronization.
        /// </summary>
        internal readonly LoggingSemaphore functionalSynchronization = new LoggingSemaphore(new System.Threading.Semaphore(1, 1), "functionalSynchronization");
        /// <summary>
        /// Binary semaphore with one slot, exposed through RequestSynchronization.
        /// </summary>
        internal readonly LoggingSemaphore requestSynchronization = new LoggingSemaphore(new System.Threading.Semaphore(1, 1), "requestSynchronization");

        /// <summary>
        /// Null when the network layer does not implement IFlowControlServices, in which case
        /// CheckFlowControl never registers anything.
        /// </summary>
        private readonly IFlowControl flowControl;
        internal readonly object _syncObject = new object();
        /// <summary>
        /// Reservation queue that decides which channel (functional, or physical by address) may
        /// get a handler next.
        /// </summary>
        private readonly HandlerAgencies agencies = new HandlerAgencies();
        /// <summary>
        /// Checked in GetPhysicalRequestHandler against the count of busy physical handlers.
        /// </summary>
        private ushort simultaneousPhysicalRequestsMax = 5;
        private readonly LinkControlTransmissionPauseHandler linkControlTransmissionPauseHandler;
        /// <summary>
        /// Read through GetLinkControlTransmissionPauseMs each time the pause handler asks, so a
        /// change through the property takes effect without rebuilding the pause handler.
        /// </summary>
        private uint linkControlTransmissionPauseMs = 300;
        /// <summary>
        /// Volatile because it is written outside the lock, in the finally of
        /// ReserveSessionRequestHandler, and read by GetFunctionalRequestHandler on other threads.
        /// </summary>
        private volatile bool isSessionControlWaiting;

        public IDiagnosticServices AppLayer => appLayer;

        /// <summary>
        /// Gets or constructs the <see cref="TorronixCoordinator"/> object.
        /// </summary>
        /// <param name="networkLayerHandler">The network layer handler object.</param>
        /// <param name="appLayer">The application layer object.</param>
        /// <returns>The existing or a new instance of <see cref="TorronixCoordinator"/>.</returns>
        public static TorronixCoordinator GetInstace(ICommunicationServices networkLayerHandler, IDiagnosticServices appLayer)
        {
            // An existing coordinator is returned unchanged, so the appLayer argument only matters
            // when a new coordinator is built.
            return coordinators.ContainsKey(networkLayerHandler) ? coordinators[networkLayerHandler] : new TorronixCoordinator(networkLayerHandler, appLayer);
        }

        /// <summary>
        /// Gets or constructs the <see cref="TorronixCoordinator"/> object.
        /// </summary>
        /// <param name="networkLayerHandler">The network layer handler object.</param>
        /// <returns>The existing or a new instance of <see cref="TorronixCoordinator"/>.</returns>
        public static TorronixCoordinator GetInstace(ICommunicationServices networkLayerHandler)
        {
            // A coordinator built through this overload keeps a null appLayer.
            return coordinators.ContainsKey(networkLayerHandler) ? coordinators[networkLayerHandler] : new TorronixCoordinator(networkLayerHandler);
        }

        private TorronixCoordinator(ICommunicationServices networkLayerHandler, IDiagnosticServices appLayer)
            : this(networkLayerHandler)
        {
            this.appLayer = appLayer;
        }

        private TorronixCoordinator(ICommunicationServices networkLayerHandler)
        {
            // Registers before subscribing to events. Check.Ensure gets the condition that no
            // coordinator exists yet for this handler, and Dictionary.Add throws on a duplicate
            // key.
            NewInstance(networkLayerHandler, this);
            networkLayer = networkLayerHandler;
            networkLayer.USData.Confirm += Confirm;
            networkLayer.USData.Indication += Indication;
            networkLayer.USDataFF.Indication += IndicationFF;
            // Optional capability of the network layer. Without it, automatic flow control has
            // nothing to act on.
            flowControl = (networkLayer as IFlowControlServices)?.FlowControl;
            sessionHandling = new SessionHandling(this);
            // Receives a delegate rather than the current value, so the pause length stays live.
            linkControlTransmissionPauseHandler = new LinkControlTransmissionPauseHandler(GetLinkControlTransmissionPauseMs);
        }

        public void Dispose()
        {
            // Runs first because closing needs sessionHandling and AppLayer, which are torn down
            // or unhooked below.
            CloseAllSessionHandlers();

            if (sessionHandling != null)
            {
                sessionHandling.Dispose();
                sessionHandling = null;
            }

            if (functionalHandler != null)
            {
                functionalHandler.Dispose();
                functionalHandler = null;
            }

            foreach (var physicalHandler in physicalHandlers.Values)
            {
                physicalHandler.Dispose();
            }

            // Unsubscribes so the network layer no longer calls into a disposed coordinator.
            if (networkLayer != null)
            {
                networkLayer.USData.Confirm -= Confirm;
                networkLayer.USData.Indication -= Indication;
                networkLayer.USDataFF.Indication -= IndicationFF;
            }

            agencies.Dispose();

            // Removes the registry entry last, so GetInstace cannot return this instance once
            // disposal has finished.
            DisposedInstance(networkLayer);
        }

        /// <summary>
        /// Timing parameters
        /// </summary>
        public TimingParameters DefaultTiming
        {
            get => defaultTiming;
            set => defaultTiming = value;
        }

        /// <summary>
        /// The ai argument is ignored. Every address uses DefaultTiming.
        /// </summary>
        public TimingParameters GetTiming(AI ai) => DefaultTiming;
        
        /// <summary>
        /// Gets and sets the AutomaticSessionHandling.
        /// </summary>
        public bool AutomaticallyHandleTesterPresent
        {
            // Backs the automaticSessionHandling flag. When it is false, the three session-control
            // forwarders near the end of the class do nothing.
            get => automaticSessionHandling;
            set => automaticSessionHandling = value;
        }

        /// <summary>
        /// Gets and sets the AutomaticFlowControl.
        /// </summary>
        public bool AutomaticFlowControl
        {
            // When false, neither SendRequest nor Indication registers addresses with flowControl.
            get => automaticFlowControl;
            set => automaticFlowControl = value;
        }

        /// <summary>
        /// Gets and sets the maximum number of simultaneous physical requests. Simultaneous functional request will not be effected by this value.
        /// Default value is 5.
        /// </summary>
        public ushort SimultaneousPhysicalRequestsMax
        {
            // Example: with the default 5 and five busy physical handlers, a sixth physical
            // request is refused; with four busy it proceeds. A value of 0 refuses every physical
            // request made through GetRequestHandler, because a count is never below 0.
            get => simultaneousPhysicalRequestsMax;
            set => simultaneousPhysicalRequestsMax = value;
        }

        /// <summary>
        /// Closes all physical and functional session handlers.
        /// </summary>
        public void CloseAllSessionHandlers()
        {
            using (log.Private.DebugMethod())
            {
                // Physical handlers close before the functional one, all under the one lock, so no
                // handler can be obtained between the two steps.
                lock (syncObject)
                {
                    CloseAllPhysicalSessionHandlers();
                    CloseFunctionalSessionHandler();
                }
            }
        }

        private void CloseAllPhysicalSessionHandlers()
        {
            if (physicalHandlers != null)
            {
                // Builds one physical SessionTarget per stored handler from its PhysicalAddress.
                // The lazy Select is enumerated by the foreach that follows.
                IEnumerable<SessionTarget> sessionTargets = physicalHandlers.Select(physicalHandler => new SessionTarget(physicalHandler.Value.PhysicalAddress, TAType.Physical));
                foreach (var target in sessionTargets)
                {
                    ClosePhysicalSessionHandler(target);
                }
            }
        }

        public void ClosePhysicalSessionHandler(SessionTarget target)
        {
            lock (syncObject)
            {
                if (sessionHandling != null)
                {
                    PhysicalSessionHandler physicalSessionHandler = sessionHandling.GetPhysical(target.TargetAddress);
                    if (physicalSessionHandler != null)
                    {
                        physicalSessionHandler.Stop();
                    }
                }

                // Called even when no session handler exists or sessionHandling is already null,
                // so SessionManager is always told the target left the extended session.
                LeavingExtendedSession(target);
            }
        }

        public void CloseFunctionalSessionHandler()
        {
            lock (syncObject)
            {
                // The functional target address is the broadcast address mapped from the
                // application layer's connection.
                IConnection connection = CommunicationBroker.Instance.GetConnection(AppLayer);
                SessionTarget target = new SessionTarget(ConnectionToAddress<BroadcastAddress>.Instance.Get(connection), TAType.Functional);

                if (sessionHandling != null)
                {
                    FunctionalSessionHandler functionalSessionHandler = sessionHandling.Functional;
                    if (functionalSessionHandler != null)
                    {
                        functionalSessionHandler.Stop();
                    }
                }
                LeavingExtendedSession(target);
            }
        }
        
        /// <summary>
        /// Looks up the connection on every call and passes it with the target to SessionManager.
        /// </summary>
        public void LeavingExtendedSession(SessionTarget target)
        {
            var connection = CommunicationBroker.Instance.GetConnection(AppLayer);
            SessionManager.Instance.LeavingExtendedSession(connection, target);
        }

        /// <summary>
        /// If successful gets a the handler for the specific address in the <see cref="MessageRequest"/>, and will create it if it is a new one. It will be set with the <see cref="MessageRequest"/>. 
        /// The handler will be released when the session timer elapse or when the repetitions required when the application layer request repetetions has finished.
        /// </summary>
        /// <param name="request">The request to be handled.</param>
        /// <param name="receiver">The receiver of the response.</param>
        /// <param name="exception">The cause if failing.</param>
        /// <param name="blockNewRequests">The requester is a session handler that should keep priority.</param>
        /// <returns>The <see cref="RequestHandler"/> if successful and null if failing.</returns>
        public RequestHandler GetRequestHandler(MessageRequest request, IReceiver receiver, out Exception exception, bool blockNewRequests)
        {
            using (log.Private.DebugMethod())
            {
                // Step one: the agencies queue must put this channel first. If it does not, the
                // caller gets a CommunicationChannelNotFirstInLineException that wraps the grant's
                // own exception, and no lock is taken.
                var grant = agencies.GrantAccess(request.AI.TAType, request.AI.TA);
                if (!grant.IsGranted)
                {
                    exception = log.Private.Warn(new CommunicationChannelNotFirstInLineException(request.AI.TA, request.AI.TAType, grant.Exception));
                    return null;
                }

                RequestHandler handler = null;

                lock (syncObject)
                {
                    // When the hook is assigned, this waits while holding the lock.
                    GetRequestHandlerEnteredSyncLock?.WaitToContinue();

                    // TAType alone picks the path. Any type other than functional is treated as
                    // physical.
                    handler = request.AI.TAType == TAType.Functional ? GetFunctionalRequestHandler(request, receiver, out exception, blockNewRequests) : GetPhysicalRequestHandler(request, receiver, out exception);
                }

                if (handler != null)
                {
                    // Agencies are told only when a handler was actually obtained.
                    agencies.ThankYou(request.AI.TAType, request.AI.TA);
                }

                return handler;
            }
        }

        /// <summary>
        /// If successful gets a the handler for the specific address in the <see cref="MessageRequest"/>, and will create it if it is a new one. It will be set with the <see cref="MessageRequest"/> and if the CommunicationChannel is correct. 
        /// The handler will be released when the sesion timer elapse or the message has been transmitted.
        /// </summary>
        /// <param name="request">The request to be handled.</param>
        /// <param name="receiver">The receiver of the response.</param>
        /// <returns>The <see cref="RequestHandler"/> if successful and null if failing.</returns>
        public RequestHandler GetRequestHandler(MessageRequest request, IReceiver receiver, bool blockNewRequests)
        {
            // Same as the overload above but drops the failure cause, so callers only see null.
            Exception exception;
            return GetRequestHandler(request, receiver, out exception, blockNewRequests);
        }

        /// <summary>
        /// Session path: skips the agencies grant, the ongoing-functional check and the
        /// simultaneous-request limit. With the default false, it waits up to the handler's
        /// BlockNewRequestsTimeoutMs, while the normal path passes true and uses a 0 ms wait.
        /// </summary>
        public RequestHandler GetPhysicalHandlerForSessionHandling(MessageRequest request, IReceiver receiver, bool useShortBlockTimeoutForTest = false)
        {
            using (log.Private.DebugMethod())
            {
                log.Private.DebugDebug("Trying to get physical Requesthandler(0x{0:X2}).", request.AI.TA);
                Exception exception;
                var handler = GetPhysicalRequestHandlerWithoutAllConditions(request, receiver, out exception, useShortBlockTimeoutForTest);
                if (handler != null)
                {
                    // Calls ThankYou even though GrantAccess was not requested on this path.
                    agencies.ThankYou(request.AI.TAType, request.AI.TA);
                }
                return handler;
            }
        }

        /// <summary>
        /// Adds a reservation to the reservation queue to wait for access to the specified address. Expected to be used by applications above the handler. 
        /// </summary>
        /// <param name="taType">Address type that shall be waited for</param>
        /// <param name="ta">The TA referred to in the operation.</param>
        /// <param name="priority">Priority for making reservation. Higher number means access priority.</param>
        /// <param name="durationMs">How long (in milliseconds) between granted access events before access shall be granted to the next top prioritized handler. Note that access shall always be granted to the specified <paramref name="taType"/><paramref name="ta"/> on demand. This duration may not exceed <see cref="ICoordinator.MaximumReservationDurationMs"/></param>
        /// <param name="context">The context reference that must be used by the application calling this method.</param>
        /// <returns>WaitHandle that will be signalled when the access is granted.</returns>
        public System.Threading.WaitHandle Reserve(TAType taType, ushort ta, int priority, uint durationMs, out object context)
        {
            log.Private.DebugDebug("Reserving. {0} address: 0x{1:x2}, Priority: {2}.", taType, ta, priority);

            // The returned context must be passed back to UnReserve to cancel this booking.
            return agencies.Book(taType, ta, priority, durationMs, out context);
        }

        /// <summary>
        /// Unreserves a previous reservation. Expected to be used by applications above the handler.
        /// </summary>
        /// <param name="taType">Address type for this unreservation.</param>
        /// <param name="ta">The TA referred to in the operation.</param>
        /// <param name="context">The context reference that is returned by the application by <see cref="Reserve"/>.</param>
        public void UnReserve(TAType taType, ushort ta, object context)
        {
            log.Private.DebugDebug("Unreserving. {0} address: 0x{1:x2} Context: {2}.", taType, ta, context);

            agencies.Cancel(taType, ta, context);
        }

        /// <summary>
        /// Subscribed to every handler's HandlerIdle event in the Create methods. It tells agencies
        /// which channel became idle: the functional channel as a whole, or a physical channel by
        /// address.
        /// </summary>
        public void HandlerIdle(RequestHandler handler)
        {
            if (handler is FunctionalRequestHandler)
            {
                agencies.NotifyFunctional();
            }
            else if (handler is PhysicalRequestHandler physical)
            {
                agencies.NotifyPhysical(physical.PhysicalAddress);
            }
        }

        public void SendRequest(MessageType messageType, AI ai, byte[] messageData, uint length)
        {
            // Registers flow control for this addressing before the request is handed to the
            // network layer.
            CheckFlowControl(ai);
            networkLayer.USData.Request(messageType, ai, messageData, length);
        }
        
        public IReadErrorable ReadErrorable => networkLayer as IReadErrorable;

        /// <summary>
        /// The indication delegate. Work as a switchboard and will make sure that each <see cref="RequestHandler"/> gets the right indication.
        /// </summary>
        /// <param name="messageType">The <see cref="MessageType"/>.</param>
        /// <param name="ai">The <see cref="AI"/>.</param>
        /// <param name="messageData">The data array.</param>
        /// <param name="length">The length of the data array.</param>
        /// <param name="result">The indication result (did it eventually work?).</param>
        /// <param name="timestamp">The timestamp for the indication.</param>
        public void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            using (log.Private.DebugMethod())
            {
                log.Private.DebugDebug("Got Indication({0}). Result: {1}.", ai, result);

                // Session handling sees every indication first, whatever handler ends up receiving
                // it.
                if (sessionHandling != null)
                {
                    sessionHandling.Indication(messageType, ai, result);
                }

                // Physical handlers are looked up by the indication's SA, not its TA: the reply
                // comes from the address the request was sent to.
                var physicalHandler = GetPhysicalHandler(ai.SA);
                if (physicalHandler != null)
                {
                    physicalHandler.Indication(messageType, ai, messageData, length, result, timestamp);
                }

                // Session functional handlers are only reached through this branch, which holds
                // because reserving one first makes sure the ordinary functional handler exists.
                if (functionalHandler != null)
                {
                    FunctionalRequestHandler functionalSessionHandler;

                    lock (syncObject)
                    {
                        // The pause hook wraps only the read of the field, so the lock is released
                        // before any handler code runs.
                        IndicationControl.EnterAndWait();
                        functionalSessionHandler = sessionFunctionalHandler;
                        IndicationControl.Leave();
                    }

                    if (functionalSessionHandler != null)
                    {
                        // The session functional handler gets the indication before the ordinary
                        // functional handler, and both get it.
                        functionalSessionHandler.Indication(messageType,ai,messageData,length,result,timestamp);
                    }

                    functionalHandler.Indication(messageType, ai, messageData, length, result, timestamp);
                }

                // Registers flow control for ai.Swap() rather than for ai as it was received.
                CheckFlowControl(ai.Swap());
            }
        }

        /// <summary>
        /// Delegate for a US_Data.confirm primitive. Work as a switchboard and will make sure that each <see cref="RequestHandler"/> gets the right confirm.
        /// </summary>
        /// <param name="messageType">The <see cref="MessageType"/>.</param>
        /// <param name="ai">The <see cref="AI"/>.</param>
        /// <param name="result">The indication result (did it eventually work?).</param>
        /// <param name="timestamp">The timestamp for the confirmation.</param>
        /// <param name="exception">If the lower layer caught an exception.</param>
        public void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception exception)
        {
            using (log.Private.DebugMethod())
            {
                log.Private.DebugDebug("Got Confirm({0}). Result: {1}.", ai, result);

                // Session handling is told first, as in Indication.
                sessionHandling?.RequestConfirm(messageType, ai, result);

                IReceiver handler;
                // A functional confirm goes to exactly one handler: the session functional handler
                // while one is reserved, otherwise the ordinary one.
                if (ai.TAType == TAType.Functional)
                {
                    lock (syncObject)
                    {
                        handler = sessionFunctionalHandler != null ? (IReceiver)sessionFunctionalHandler : functionalHandler;
                    }

                }
                else
                {
                    // Confirms are for our own requests, so the physical handler is found by TA,
                    // unlike Indication, which uses SA.
                    handler = GetPhysicalHandler(ai.TA);
                }
                if (handler != null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    handler.Confirm(messageType, ai, result, timestamp, exception);
                }
                else
                {
                    log.Private.DebugDebug("No handler for received Confirm({0}).", ai);
                }
            }
        }

        /// <summary>
        /// Called when performing a Consecutive Frame (CF) transmission.
        /// </summary>
        /// <param name="messageType">The <see cref="MessageType"/>.</param>
        /// <param name="ai">The <see cref="AI"/>.</param>
        /// <param name="length">The length of the whole message of which this CF is a part.</param>
        /// <param name="timestamp">The timestamp for the indication.</param>
        public void IndicationFF(MessageType messageType, AI ai, uint length, uint timestamp)
        {
            using (log.Private.DebugMethod())
            {
                log.Private.DebugDebug("Got IndicationFF({0}).", ai);

                // Same routing as Indication by SA, but the session functional handler does not
                // receive first-frame indications.
                var physicalHandler = GetPhysicalHandler(ai.SA);
                if (physicalHandler != null)
                {
                    physicalHandler.IndicationFF(messageType, ai, length, timestamp);
                }

                if (functionalHandler != null)
                {
                    functionalHandler.IndicationFF(messageType, ai, length, timestamp);
                }
            }
        }

        public void DiagnosticSessionControlConfirm(MessageType messageType, AI ai, SessionType sessionType, bool suppressPositiveAnswer)
        {
            // Forwarded only while automatic session handling is on. Otherwise the confirm is
            // dropped here.
            if (automaticSessionHandling)
            {
                sessionHandling.DiagnosticSessionControlConfirm(messageType, ai, sessionType, suppressPositiveAnswer);
            }
        }

        public void DiagnosticSessionControlIndicationFromPhysicalRequest(MessageType messageType, AI ai, SessionType sessionType, bool suppressPositiveAnswer)
        {
            if (automaticSessionHandling)
            {
                sessionHandling.DiagnosticSessionControlIndicationFromPhysicalRequest(messageType, ai, sessionType, suppressPositiveAnswer);
            }
        }

        public void EcuResetConfirm(MessageType messageType, AI ai)
        {
            if (automaticSessionHandling)
            {
                sessionHandling.EcuResetConfirm(messageType, ai);
            }
        }

        /// <summary>
        /// Reserve a request handler specifically for session handling. The called must use <see cref="FreeSessionRequestHandler"/> to release it to terminate it,
        /// </summary>
        /// <param name="request">The request to start with.</param>
        /// <param name="receiver">The receiver of the callbacks.</param>
        /// <returns>The session handling request handler, or null if not possible.</returns>
        public RequestHandler ReserveSessionRequestHandler(MessageRequest request, IReceiver receiver)
        {
            // Public entry point; always uses the normal block timeout.
            return ReserveSessionRequestHandler(request, receiver, false);
        }

        internal RequestHandler ReserveSessionRequestHandler(MessageRequest request, IReceiver receiver, bool useShortBlockTimeoutForTest)
        {
            try
            {
                RequestHandler newHandler = null;
                if (request.AI.TAType == TAType.Functional)
                {
                    // While set, GetFunctionalRequestHandler refuses blocking functional requests.
                    // The finally clears it on every exit, including the early null return.
                    isSessionControlWaiting = true;
                    FunctionalRequestHandler functionalRequestHandler;
                    lock (syncObject)
                    {
                        // Only one session functional handler may exist at a time. A second
                        // reservation is logged as fatal and returns null.
                        if (sessionFunctionalHandler != null)
                        {
                            log.Both.Fatal(new Exception("Session functional handler already busy."));
                            return null;
                        }

                        // Creates the ordinary handler with no receiver and resets its request, so
                        // it exists to pass synchronization on and carries no pending request.
                        if (functionalHandler == null)
                        {
                            CreateFunctionalHandler(request, null);
                            functionalHandler.ResetRequest();
                        }

                        functionalRequestHandler = functionalHandler;
                    }

                    // Runs outside the lock because it may wait for the ordinary functional
                    // request to finish. In short-timeout mode the wait is 0.
                    var success = useShortBlockTimeoutForTest ? functionalRequestHandler.BlockNewFunctionalRequests(0) : functionalRequestHandler.BlockNewFunctionalRequests();
                    if (success)
                    {
                        lock (syncObject)
                        {
                            // Built with the same pause callbacks as ordinary handlers, but it is
                            // not subscribed to HandlerIdle and is not stored as
                            // functionalHandler.
                            sessionFunctionalHandler = new FunctionalRequestHandler(request, receiver, this, linkControlTransmissionPauseHandler.CheckForTransitionBaudrateAndConfirmation, linkControlTransmissionPauseHandler.ConfirmTransitionBaudrateIfNeeded, "Session");
                            // Hands the functional synchronization from the ordinary handler to
                            // the session handler, so the session handler now controls the
                            // functional channel.
                            functionalHandler.MoveFunctionalSynchronization(sessionFunctionalHandler);
                            newHandler = sessionFunctionalHandler;
                        }

                        // If the new handler cannot block new requests, its blocks are released,
                        // it is freed and the caller gets null.
                        if (!newHandler.BlockNewRequests())
                        {
                            newHandler.ResetAndReleaseBlocks();
                            FreeSessionRequestHandler(newHandler);
                            newHandler = null;
                        }
                    }
                }
                else
                {
                    // Physical session handlers are ordinary entries in physicalHandlers, obtained
                    // without the queue or the limit checks.
                    newHandler = GetPhysicalHandlerForSessionHandling(request, receiver);
                }

                return newHandler;
            }
            finally
            {
                isSessionControlWaiting = false;
            }
        }

        public void FreeSessionRequestHandler(RequestHandler handler)
        {
            lock (syncObject)
            {
                // Only the current session functional handler is disposed and cleared. Any other
                // handler passed in, including a physical one, is ignored.
                if (sessionFunctionalHandler != null && sessionFunctionalHandler == handler)
                {
                    sessionFunctionalHandler.Dispose();
                    sessionFunctionalHandler = null;
                }
            }
        }

        internal SessionControl GetActiveSessionHandling(AI ai)
        {
            // Throws if called after Dispose, because sessionHandling is null then.
            return sessionHandling.GetActiveSessionHandling(ai);
        }

        private static void NewInstance(ICommunicationServices networkLayerHandler, TorronixCoordinator coordinator)
        {
            // Guards against a second coordinator for the same network layer handler before the
            // registry is changed.
            Check.Ensure(log, !coordinators.ContainsKey(networkLayerHandler), "Attempt to create a second coordinator for the same network layer handler.");
            coordinators.Add(networkLayerHandler, coordinator);
        }

        internal static RequestHandler PeekHandler(ICommunicationServices networkLayer, AI ai)
        {
            // Probe request with no data and length 0 for the given addressing, using default
            // timing.
            MessageRequest request = new MessageRequest(MessageType.Diagnostics, ai, null, 0, false, new TimingParameters(true));
            RequestHandler handler = null;
            if (coordinators.ContainsKey(networkLayer))
            {
                // Goes through the full GetRequestHandler path, including the agencies grant,
                // without blocking new requests.
                handler = coordinators[networkLayer].GetRequestHandler(request, null, false);
                // Releases the handler's blocks at once, so peeking does not keep the channel
                // held.
                handler?.ResetAndReleaseBlocks();
            }

            return handler;
        }

        /// <summary>
        /// Returns null when no coordinator is registered for the network layer.
        /// </summary>
        internal static SessionControl GetActiveSessionHandling(ICommunicationServices networkLayer, AI ai)
        {
            SessionControl active = null;
            if (coordinators.ContainsKey(networkLayer))
            {
                active = coordinators[networkLayer].GetActiveSessionHandling(ai);
            }
            return active;
        }

        private static void DisposedInstance(ICommunicationServices networkLayerHandler)
        {
            coordinators.Remove(networkLayerHandler);
        }

        private void CreateFunctionalHandler(MessageRequest request, IReceiver receiver)
        {
            // Ordinary functional handler. Its HandlerIdle event is wired to notify agencies.
            functionalHandler = new FunctionalRequestHandler(request, receiver, this, linkControlTransmissionPauseHandler.CheckForTransitionBaudrateAndConfirmation, linkControlTransmissionPauseHandler.ConfirmTransitionBaudrateIfNeeded);
            functionalHandler.HandlerIdle += HandlerIdle;
        }

        private PhysicalRequestHandler CreatePhysicalHandler(MessageRequest request, IReceiver receiver)
        {
            // Stored under request.AI.TA. Dictionary.Add throws on a duplicate, so callers check
            // ContainsKey under the lock first.
            var physicalHandler = new PhysicalRequestHandler(request, receiver, this, linkControlTransmissionPauseHandler.CheckForTransitionBaudrateAndConfirmation, linkControlTransmissionPauseHandler.ConfirmTransitionBaudrateIfNeeded);
            physicalHandler.HandlerIdle += HandlerIdle;
            physicalHandlers.Add(request.AI.TA, physicalHandler);
            return physicalHandler;
        }

        private RequestHandler GetFunctionalRequestHandler(MessageRequest request, IReceiver receiver, out Exception exception, bool blockNewRequests)
        {
            log.Private.DebugDebug("Trying to get functional RequestHandler.");
            exception = null;

            // Functional requests wait for all physical traffic to end, the counterpart of the
            // ongoing-functional check in GetPhysicalRequestHandler.
            if (AnyOngoingPhysicalRequest())
            {
                exception = new CommunicationChannelAccessRefusedException(request.AI.TA, request.AI.TAType, "There are ongoing physical requests.");
                return null;
            }

            if (functionalHandler == null)
            {
                // A new handler takes the request in its constructor. With blockNewRequests it
                // must manage to block new functional requests with no wait.
                CreateFunctionalHandler(request, receiver);
                if (blockNewRequests && !functionalHandler.BlockNewFunctionalRequests(0))
                {
                    exception = log.Private.Warn(new CommunicationChannelBusyException(request.AI.TA, request.AI.TAType));
                    return null;
                }
            }
            else
            {
                if (blockNewRequests)
                {
                    // A blocking request on an existing handler is refused if a session
                    // reservation is waiting or active, if the handler is busy or not started, or
                    // if functional requests cannot be blocked immediately.
                    if (isSessionControlWaiting || sessionFunctionalHandler != null || !IsHandlerAvailable(functionalHandler) || !functionalHandler.BlockNewFunctionalRequests(0))
                    {
                        exception = log.Private.Warn(new CommunicationChannelBusyException(request.AI.TA, request.AI.TAType));
                        return null;
                    }
                }
                else
                {
                    // A non-blocking request only needs the handler to be started and idle.
                    if (!IsHandlerAvailable(functionalHandler))
                    {
                        exception = log.Private.Warn(new CommunicationChannelBusyException(request.AI.TA, request.AI.TAType));
                        return null;
                    }
                }

                log.Private.DebugDebug("Functional RequestHandler is available.");
                // Reuse path: the existing handler takes over the new request and receiver.
                functionalHandler.SetRequest(request, receiver);
            }

            if (!functionalHandler.BlockNewRequests())
            {
                functionalHandler.ResetAndReleaseBlocks();
                exception = log.Private.Warn(new CommunicationChannelAccessRefusedException(request.AI.TA, request.AI.TAType, "The previous request has not managed to send within the block request timeout."));
                return null;
            }
            
            return functionalHandler;
        }

        private bool AnyOngoingPhysicalRequest()
        {
            // FirstOrDefault on the dictionary yields a default pair with a null Value when no
            // handler is busy, which the null check below relies on.
            var busyHandler = physicalHandlers.FirstOrDefault(physicalRequestHandler => !IsHandlerAvailable(physicalRequestHandler.Value));

            if (busyHandler.Value != null)
            {
                log.Private.Debug("Ongoing Physical request at channel: {0}", busyHandler.Key);
                return true;
            }

            return false;
        }

        private RequestHandler GetPhysicalRequestHandler(MessageRequest request, IReceiver receiver, out Exception exception)
        {
            // Always applies the simultaneous-request limit.
            return GetPhysicalRequestHandler(request, receiver, false, out exception);
        }

        private RequestHandler GetPhysicalRequestHandler(MessageRequest request, IReceiver receiver, bool ignoreMaxNumberOfSimultaneousHandlers, out Exception exception)
        {
            log.Private.DebugDebug("Trying to get physical Requesthandler(0x{0:X2}).", request.AI.TA);

            // Physical requests are refused while the functional handler exists and is busy or not
            // started.
            if (functionalHandler != null && !IsHandlerAvailable(functionalHandler))
            {
                exception = log.Private.Warn(new CommunicationChannelAccessRefusedException(request.AI.TA, request.AI.TAType, "There is an ongoing functional request."));
                return null;
            }

            // Link Control Baudrate Transmission Pause test
            // demands an exception if the number of ongoing requests exceeds a certain number
            if (!ignoreMaxNumberOfSimultaneousHandlers && GetNumberOfBusyHandlers() >= SimultaneousPhysicalRequestsMax)
            {
                exception = log.Private.Warn(new SimultaneousPhysicalRequestsMaxException(request.AI.TA, SimultaneousPhysicalRequestsMax));
                return null;
            }

            // true selects a 0 ms block wait on the normal path.
            return GetPhysicalRequestHandlerWithoutAllConditions(request, receiver, out exception, true);
        }

        private RequestHandler GetPhysicalRequestHandlerWithoutAllConditions(MessageRequest request, IReceiver receiver, out Exception exception, bool useShortBlockTimeout)
        {
            exception = null;

            PhysicalRequestHandler physicalHandler;
            var physicalAddressThatMustBeOurs = request.AI.TA;
            lock (syncObject)
            {
                // Created under the lock so two callers cannot both add a handler for the same
                // address.
                if (!physicalHandlers.ContainsKey(physicalAddressThatMustBeOurs))
                {
                    physicalHandler = CreatePhysicalHandler(request, receiver);
                }
                else
                {
                    physicalHandler = physicalHandlers[request.AI.TA];
                    // An existing handler must be started and idle before it takes the new
                    // request.
                    if (!IsHandlerAvailable(physicalHandler))
                    {
                        exception = log.Private.Warn(new CommunicationChannelBusyException(request.AI.TA, request.AI.TAType));
                        return null;
                    }

                    log.Private.DebugDebug("Physical RequestHandler(0x{0:X2}) is available.", request.AI.TA);
                    physicalHandler.SetRequest(request, receiver);
                }
            }

            // Waits 0 ms or the handler's own BlockNewRequestsTimeoutMs. On failure the request
            // just set is reset and null is returned.
            if (!physicalHandler.BlockNewRequests(useShortBlockTimeout ? 0 : physicalHandler.BlockNewRequestsTimeoutMs))
            {
                physicalHandler.ResetRequest();
                exception = log.Private.Warn(new CommunicationChannelAccessRefusedException(request.AI.TA, request.AI.TAType, "Timed out waiting for previous request to StartRequest."));
                return null;
            }

            return physicalHandler;
        }

        private static bool IsHandlerAvailable(RequestHandler handler)
        {
            // A handler that is not started counts as unavailable, so it is also counted busy and
            // blocks the opposite address type.
            return handler.IsStarted && !handler.IsBusy;
        }

        private ushort GetNumberOfBusyHandlers()
        {
            // Counts every physical handler that is not started or is busy.
            return (ushort)physicalHandlers.Values.Count(h => !IsHandlerAvailable(h));
        }

        private void CheckFlowControl(AI ai)
        {
            if (automaticFlowControl && flowControl != null)
            {
                // Only runs when automatic flow control is on and the network layer offers flow
                // control.
                flowControl.Add(ai);
            }
        }

        private RequestHandler GetPhysicalHandler(ushort physicalAddress)
        {
            // Plain lookup without the lock. Returns null for addresses that have never been
            // requested.
            if (physicalHandlers.ContainsKey(physicalAddress))
            {
                return physicalHandlers[physicalAddress];
            }
            log.Private.DebugDebug("Could not find physical RequestHandler(0x{0:X2}).", physicalAddress);
            return null;
        }

        /// <summary>
        /// Handlers given this coordinator as an INetworkLayerProvider see the same lock object
        /// used throughout this class.
        /// </summary>
        object INetworkLayerProvider.syncObject => _syncObject;

        internal object syncObject => _syncObject;

        public LoggingSemaphore FunctionalSynchronization => functionalSynchronization;

        public LoggingSemaphore RequestSynchronization => requestSynchronization;

        private uint GetLinkControlTransmissionPauseMs()
        {
            return LinkControlTransmissionPauseMs;
        }

        /// <summary>
        /// Builds a new wrapper on every read. The values it returns are clones taken when each
        /// property is read.
        /// </summary>
        public IIso15765Statistics Statistics => new CoordinatorStatistics(this);

        public delegate uint GetLinkControlTransmissionPauseMsDelegate();

        public uint LinkControlTransmissionPauseMs
        {
            get => linkControlTransmissionPauseMs;
            set => linkControlTransmissionPauseMs = value;
        }

        /// <summary>
        /// Returns false when the network layer does not implement IBussOffHandler.
        /// </summary>
        public bool ReconnectIfBusOff() => (networkLayer as IBussOffHandler)?.ReconnectIfBusOff() ?? false;

        public void ConcludeFunctionalRequestHandler()
        {
            // Fires the functional handler's P2Timer now instead of letting it elapse. Without a
            // functional handler this does nothing.
            if (functionalHandler != null)
            {
                functionalHandler.P2Timer.Fire();
            }
        }

        /// <summary>
        /// Number of entries held by agencies.
        /// </summary>
        public int QueueCount => agencies?.Count ?? 0;

        public bool WaitForQueueChange(int timeoutMs)
        {
            // True only if agencies signal a queue change within timeoutMs.
            return agencies?.QueueChanged.WaitOne(timeoutMs) == true;
        }

        private class CoordinatorStatistics : IIso15765Statistics
        {
            private readonly TorronixCoordinator coordinator;

            public CoordinatorStatistics(TorronixCoordinator coordinator)
            {
                this.coordinator = coordinator;
            }

            public IIso15765PhysicalStatistics PhysicalStatistics => new PhysicalStatistics(coordinator);

            /// <summary>
            /// Returns a cloned snapshot, or empty statistics if no functional request has ever
            /// been made.
            /// </summary>
            public IIso15765ChannelStatistics FunctionalStatistics => coordinator.functionalHandler != null ? coordinator.functionalHandler.Statistics.Clone() : new RequestHandler.ChannelStatistics();
        }

        private class PhysicalStatistics : IIso15765PhysicalStatistics
        {
            private readonly TorronixCoordinator coordinator;

            internal PhysicalStatistics(TorronixCoordinator coordinator)
            {
                this.coordinator = coordinator;
            }

            public IIso15765ChannelStatistics this[ushort physicalAddress]
            {
                get
                {
                    var physicalHandler = coordinator.GetPhysicalHandler(physicalAddress);
                    // Unknown addresses give empty statistics and do not create a handler.
                    return physicalHandler != null ? physicalHandler.Statistics.Clone() : new RequestHandler.ChannelStatistics();
                }
            }
        }
    }
}
