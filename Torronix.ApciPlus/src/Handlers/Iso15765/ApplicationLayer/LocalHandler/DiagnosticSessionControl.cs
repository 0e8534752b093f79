/*
 * Runs the diagnostic session control service and tracks each outstanding request in a dictionary
 * keyed by target address and functional flag. Request records the session type, suppression flag
 * and addressing of the latest call in instance fields, builds the two-byte message, starts it
 * through a handler from the coordinator and stores a SessionRequest. Confirm reacts to the send
 * result, Indication parses the server's reply and looks up the stored entry, and Timeout drops
 * the entry. Every dictionary access locks the dictionary itself, while the instance fields
 * describe only the most recent request.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.DiagnosticSessionControl;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Handlers.ApplicationLayerBase;
using Torronix.ApciPlus.Utilities;
using log = Torronix.ApciPlus.Logging.DoubleLog;
using Result = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Result;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Holds what is kept about one outstanding session request until a reply, a failed send or a
    /// timeout removes it.
    /// </summary>
    struct SessionRequest
    {
        /// <summary>
        /// The target
        /// </summary>
        public SessionTarget target;

        public ushort SendingAddress;

        public bool suppressPositiveAnswer;

        public TimingParameters SessionTiming;

        public bool SessionNeedTP;

        public SessionRequest(ushort SA, ushort TA, byte RA, TAType taType, MessageType messageType, bool suppressPositiveAnswer, bool NeedTP)
        {
            this.target = new SessionTarget(TA, RA, messageType == MessageType.RemoteDiagnostics, taType);
            this.SendingAddress = SA;
            this.suppressPositiveAnswer = suppressPositiveAnswer;
            // This timing is only a starting value; Request overwrites it with the coordinator's
            // default timing right after construction.
            this.SessionTiming = new TimingParameters(true);
            this.SessionNeedTP = NeedTP;
        }
    }

    /// <summary>
    /// Dictionary key for pending requests, so the same address is tracked separately for physical
    /// and functional requests.
    /// </summary>
    struct SRKey
    {
        /// <summary>
        /// The target
        /// </summary>
        public ushort Target;
        /// <summary>
        /// The functional
        /// </summary>
        public bool Functional;

        /// <summary>
        /// Initializes a new instance of the <see cref="SRKey"/> struct.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="functional">if set to <c>true</c> [functional].</param>
        public SRKey(ushort target, bool functional)
        {
            this.Target = target;
            this.Functional = functional;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            if (this.Functional)
            {
                // Functional keys are offset by 256, so target 0x10 hashes to 16 when physical and
                // 272 when functional. Remaining collisions, such as physical 0x110 against
                // functional 0x10, are told apart by Equals.
                return 256 + this.Target;
            }

            return this.Target;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj is SRKey)
            {
                SRKey srKey = (SRKey)obj;
                // Both fields must match, and an object of any other type is never equal.
                return (this.Target == srKey.Target) && (this.Functional == srKey.Functional);
            }

            return false;
        }
    }

    /// <inheritdoc/>
    internal class DiagnosticSessionControl : ServiceBase<DiagnosticSessionControl>, IDiagnosticSessionControl
    {
        /// <summary>
        /// The dlog
        /// </summary>
        private static readonly log dlog = new log(typeof(DiagnosticSessionControl));

        /// <summary>
        /// The pending requests
        /// </summary>
        private Dictionary<SRKey, SessionRequest> pendingRequests = new Dictionary<SRKey, SessionRequest>();
        /// <summary>
        /// The is suppress positive answer
        /// </summary>
        private bool isSuppressPositiveAnswer;
        /// <summary>
        /// The is request physical
        /// </summary>
        private bool isRequestPhysical;
        /// <summary>
        /// The session type
        /// </summary>
        private SessionType sessionType = SessionType.DefaultSession;

        /// <summary>
        /// 0x10 is the request service byte and 0x50 the positive-response byte, the request byte
        /// plus 0x40 as ISO 14229 defines.
        /// </summary>
        internal DiagnosticSessionControl(ICoordinator coordinator) : base(coordinator, 0x10, 0x50)
        {
        }

        public void Request(RequestParams request)
        {
            // Every shorter overload ends in the nullable-timing Request below, where a null
            // timing falls back to the coordinator's default.
            Request(request, null, null);
        }

        public void Request(RequestParams request, Action beforeSendingRequest)
        {
            Request(request, null, beforeSendingRequest);
        }

        /// <inheritdoc/>
        void IDiagnosticSessionControl.Request(Communication.Iso14229.ApplicationLayer.DiagnosticSessionControl.RequestParams request, TimingParameters tp)
        {
            Request(request, tp, null);
        }

        public void Request(RequestParams request, TimingParameters tp, Action beforeSendingRequest)
        {
            // The cast to TimingParameters? selects the worker overload below instead of calling
            // this one again.
            Request(request, (TimingParameters?)tp, beforeSendingRequest);
        }

        /// <summary>
        /// Requests the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="tp">The tp.</param>
        public void Request(RequestParams request, TimingParameters? tp, Action beforeSendingRequest)
        {
            using (log.DebugMethod())
            {
                // These fields describe only the latest request and are read later by Indication
                // and Confirm, so a second Request made before the first is answered replaces
                // them.
                this.sessionType = (SessionType)request.Sessiontype;
                this.isSuppressPositiveAnswer = request.SuppressPositiveResponse;
                isRequestPhysical = request.AddressInfo.TAType == TAType.Physical;


                // The key uses the request's target address, which is the address the reply
                // carries as its source in Indication.
                SRKey key = new SRKey(request.AddressInfo.TA, request.AddressInfo.TAType == TAType.Functional);

                bool NeedTP;
                // Only ExtendedDiagnostic sets NeedTP; default, programming and any other session
                // types leave it false.
                switch ((SessionType)request.Sessiontype)
                {
                    case SessionType.DefaultSession:
                    case SessionType.ProgrammingSession:
                        NeedTP = false;
                        break;
                    case SessionType.ExtendedDiagnosticSession:
                        NeedTP = true;
                        break;
                    default:
                        NeedTP = false;
                        break;
                }
                SessionRequest sessionRequest;
                MessageType messageType;

                // With address extension, the AE byte is stored in the target and the message type
                // is Extended; otherwise 0 is stored and the type is Normal.
                if (request.AddressInfo.IsExtensionUsed)
                {
                    messageType = MessageType.RemoteDiagnostics;
                    sessionRequest = new SessionRequest(
                        request.AddressInfo.SA,
                        request.AddressInfo.TA,
                        (Byte)request.AddressInfo.AE,
                        request.AddressInfo.TAType, messageType, request.SuppressPositiveResponse, NeedTP);
                }
                else
                {
                    messageType = MessageType.Diagnostics;
                    sessionRequest = new SessionRequest(
                        request.AddressInfo.SA,
                        request.AddressInfo.TA,
                        0,
                        request.AddressInfo.TAType, messageType, request.SuppressPositiveResponse, NeedTP);
                }

                // The stored timing is always the coordinator default, even when the caller passes
                // a timing; a caller timing applies only to the message sent below.
                sessionRequest.SessionTiming = this.Coordinator.DefaultTiming;
                byte[] data = new byte[2];
                data[0] = si;

                // Bit 7 of the session byte asks the server to suppress its positive response; for
                // example, session byte 0x03 with suppression is sent as 0x83.
                if (request.SuppressPositiveResponse)
                {
                    data[1] = (byte)(request.Sessiontype | 0x80);
                }
                else
                {
                    data[1] = request.Sessiontype;
                }

                // A null tp means the coordinator's default timing is used for this message.
                MessageRequest messageRequest = new MessageRequest(messageType, request.AddressInfo, data, (uint)data.Length, request.SuppressPositiveResponse, tp ?? this.Coordinator.DefaultTiming);

                // When no handler is returned, the out exception is thrown below, so nothing is
                // stored and the callback does not run.
                var requestHandler = Coordinator.GetRequestHandler(messageRequest, this, out Exception? exceptionObject, true);
                if (requestHandler != null)
                {
                    // The callback runs only once a handler exists, and it runs just before the
                    // request starts.
                    beforeSendingRequest?.Invoke();
                    requestHandler.StartRequest();

                    lock (pendingRequests)
                    {
                        // A newer request to the same target with the same addressing replaces any
                        // entry still waiting.
                        if (pendingRequests.ContainsKey(key))
                        {
                            pendingRequests[key] = sessionRequest;
                        }
                        else
                        {
                            pendingRequests.Add(key, sessionRequest);
                        }
                    }
                }
                else
                {
                    throw exceptionObject;
                }
            }
        }

        /// <inheritdoc/>
        internal override void Indication(MessageType messageType, AI ai, byte[] messageData, uint length, Result result, uint timestamp)
        {
            using (log.DebugMethod())
            {
                // The reply comes from the server, so its source address is looked up under both
                // functional and physical addressing.
                SRKey keyFunctional = new SRKey(ai.SA, true);
                SRKey keyPhysical = new SRKey(ai.SA, false);

                if (result == Result.Ok)
                {
                    if (messageData[0] == ConfirmSI)
                    {
                        try
                        {
                            // The coordinator is told about the reply only when the latest request
                            // was physical.
                            if (this.isRequestPhysical)
                            {
                                this.Coordinator.DiagnosticSessionControlIndicationFromPhysicalRequest(messageType, ai, this.sessionType, this.isSuppressPositiveAnswer);
                            }

                            if (length < 2)
                            {
                                BaseConfirmParams.MessageTooShort((int)length, "diagnosticSessionType");
                            }

                            ConfirmParams confirmToClient = new ConfirmParams(ai, Communication.ApplicationLayerBase.Result.Positive, messageData[1]);

                            // Timing is read only when the response is exactly six bytes long.
                            // P2Server is bytes 2 and 3 taken big-endian, and P2ExtServer is bytes
                            // 4 and 5 times 10, so bytes 00 32 01 F4 give 50 and 5000. Any other
                            // length leaves both unset.
                            if (length == 6)
                            {
                                confirmToClient.P2Server = 256 * messageData[2] + messageData[3];
                                confirmToClient.P2ExtServer = 10 * (256 * messageData[4] + messageData[5]);
                            }

                            SessionRequest? pendingSession = null;
                            lock (this.pendingRequests)
                            {
                                // A functional entry is checked first and stays in place, while a
                                // physical entry is removed because its single reply has arrived.
                                if (this.pendingRequests.ContainsKey(keyFunctional))
                                {
                                    pendingSession = this.pendingRequests[keyFunctional];
                                }
                                else if (this.pendingRequests.ContainsKey(keyPhysical))
                                {
                                    pendingSession = this.pendingRequests[keyPhysical];
                                    this.pendingRequests.Remove(keyPhysical);
                                }
                            }

                            // For ExtendedDiagnostic with a found entry, nonzero server values are
                            // copied into the timing taken from that entry; a zero means the
                            // response gave no value and is skipped.
                            switch ((SessionType)confirmToClient.Sessiontype)
                            {
                                case SessionType.DefaultSession:
                                case SessionType.ProgrammingSession:
                                    log.DebugDebug("Changed to DefaultSession.");
                                    break;
                                case SessionType.ExtendedDiagnosticSession:
                                    log.DebugDebug("Changed to NON-DefaultSession. Call StartSessionHandler");
                                    if (pendingSession.HasValue)
                                    {
                                        var timingParameters = pendingSession.Value.SessionTiming;

                                        if (confirmToClient.P2Server != 0)
                                        {
                                            timingParameters.P2Server = (Int16)confirmToClient.P2Server;
                                        }

                                        if (confirmToClient.P2ExtServer != 0)
                                        {
                                            timingParameters.P2ServerExt = (Int16)confirmToClient.P2ExtServer;
                                        }
                                    }
                                    break;
                            }
                            // The client gets this confirm for every positive response, whether or
                            // not a pending entry was found.
                            this.ConfirmService(confirmToClient);
                        }
                        catch (Exception e)
                        {
                            // Any exception raised while handling the positive response becomes an
                            // invalid-message timeout through the Timeout override below.
                            this.Timeout(TimeoutType.InvalidMessageFromPeer, ai, e);
                        }
                    }
                    else if ((messageData[0] == 0x7F) && (messageData[1] == si))
                    {
                        // A negative reply is 0x7F followed by this service's request byte and a
                        // response code; only a physical entry is removed here, and a functional
                        // one stays.
                        lock (this.pendingRequests)
                        {
                            if (this.pendingRequests.ContainsKey(keyPhysical))
                            {
                                this.pendingRequests.Remove(keyPhysical);
                            }
                        }

                        NegativeConfirmParams confirmToClient = new NegativeConfirmParams
                        {
                            Result = Communication.ApplicationLayerBase.Result.Negative,
                            responseCode = messageData[2],
                            SI = messageData[1],
                            AddressInfo = ai
                        };

                        this.ConfirmService(confirmToClient);
                    }
                    else
                    {
                        // A reply that is neither positive nor a negative reply to this service is
                        // logged with a hex dump and reported as an invalid message from the peer.
                        CommunicationException communicationException = new CommunicationException(
                            CommunicationProblem.MessageDataFormatError,
                            $"received messageData:{ByteArray.Format("{0:X2} ", messageData, (int)length)}");
                        this.Timeout(TimeoutType.InvalidMessageFromPeer, ai, communicationException);
                        dlog.Both.Error(communicationException);
                    }
                }
                else
                {
                    // A network-layer failure is reported as an internal error without the data
                    // being examined.
                    CommunicationException communicationException = new CommunicationException(CommunicationProblem.NetworkLayerError, $"NetworkLayer returned result: {result}");
                    this.Timeout(TimeoutType.InternalError, ai, communicationException);
                    dlog.Both.Error(communicationException);
                }
            }
        }

        /// <inheritdoc/>
        internal override void Confirm(MessageType messageType, AI ai, Result result, uint timestamp, Exception? exception)
        {
            using (log.DebugMethod())
            {
                ReqConfirmParams confirmToUser;
                if (result == Result.Ok)
                {
                    //We have sent DiagnosticSessionControlRequest
                    Coordinator.DiagnosticSessionControlConfirm(messageType, ai, this.sessionType, this.isSuppressPositiveAnswer);

                    // When any session other than ExtendedDiagnostic is sent successfully, the
                    // session and security managers for the address are reset; sessionType is the
                    // value from the latest Request.
                    if (this.sessionType != SessionType.ExtendedDiagnosticSession)
                    {
                        ResetSessionAndSecurityManagers(ai);
                    }

                    confirmToUser = new ReqConfirmParams(ai, si, Communication.ApplicationLayerBase.Result.Positive);
                }
                else
                {
                    // After a failed send no reply will come, so the entry keyed by the request's
                    // own target and addressing is removed; the result of LogError goes into the
                    // user confirm.
                    confirmToUser = new ReqConfirmParams(ai, si, Communication.ApplicationLayerBase.Result.Negative, LogError(Iso15765NetworkLayerPrimitive.Confirm, result, ai, exception));
                    //If error then just remove the request.
                    SRKey key = new SRKey(ai.TA, ai.TAType == TAType.Functional);
                    lock (this.pendingRequests)
                    {
                        if (this.pendingRequests.ContainsKey(key))
                        {
                            this.pendingRequests.Remove(key);
                        }
                    }
                }

                // The user confirm is sent on both paths, after the pending entry has been
                // handled.
                RequestConfirm(confirmToUser);
            }
        }

        /// <inheritdoc/>
        internal override void Timeout(TimeoutType reason, AI ai, Exception exceptionObject)
        {
            using (log.DebugMethod())
            {
                // The key is built the same way Request built it, and the entry is dropped before
                // the base class reports the timeout.
                SRKey key = new SRKey(ai.TA, ai.TAType == TAType.Functional);
                lock (this.pendingRequests)
                {
                    if (this.pendingRequests.ContainsKey(key))
                    {
                        SessionRequest sessionRequest = this.pendingRequests[key];
                        this.pendingRequests.Remove(key);
                    }
                }

                base.Timeout(reason, ai, exceptionObject);
            }
        }
    }
}
