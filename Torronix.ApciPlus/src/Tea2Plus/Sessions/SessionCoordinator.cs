/*
 * Coordinates the diagnostic sessions on one connection. Each node has a counted session of its
 * own (physical); all nodes together can be held in the extended session functionally. While the
 * functional session is entered, nodes are in the extended session already, so their own sessions
 * neither enter nor leave it. One user can reserve the coordinator, which keeps everybody else from
 * entering sessions. The extended session pump keeps the nodes in the extended session by sending
 * functional tester present every SessionPumpPeriod milliseconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Services;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;
using IDiagnosticServices = Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer.IDiagnosticServices;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    internal sealed class SessionCoordinator : ISessionCoordinator, IFunctionalSessionCordinatable, IDisposable
    {
        private const uint DefaultSessionPumpPeriodMs = 2000;
        private static readonly DoubleLog log = new DoubleLog(typeof(SessionCoordinator));

        /// <summary>
        /// Guards the functional count, the reservation and the pump timer. It is exposed through
        /// SyncObject so callers can group several calls under the same lock.
        /// </summary>
        private readonly object syncObject = new object();
        private readonly IConnection connection;
        private readonly NodeSessionCollection nodeSessions;
        private readonly FunctionalSessionTarget functionalTarget;
        /// <summary>
        /// Starts signaled because no pump runs yet. It is reset when the pump starts and set when
        /// it stops, which is what WaitForPumpToEnd waits on.
        /// </summary>
        private readonly ManualResetEvent pumpEnded = new ManualResetEvent(true);
        /// <summary>
        /// The holder is compared by reference, so only the same object instance counts as the
        /// reserver.
        /// </summary>
        private object reserver;
        private uint functionalSessionCount;
        private Timer pump;
        /// <summary>
        /// The deadline is checked on each pump tick. DateTime.MaxValue means pump until stopped.
        /// </summary>
        private DateTime pumpEnd;

        public SessionCoordinator(IConnection connection, CreateSessionDelegate createSession)
        {
            this.connection = connection;
            // Node sessions are created lazily, each with this coordinator and the connection, so
            // a session can report back here.
            nodeSessions = new NodeSessionCollection(nodeId => createSession(this, connection, nodeId));
            functionalTarget = new FunctionalSessionTarget(connection);
            SessionPumpPeriod = DefaultSessionPumpPeriodMs;
        }

        public NodeSessionCollection NodeSessions => nodeSessions;

        ISessions ISessionCoordinator.NodeSessions => nodeSessions;

        public object SyncObject => syncObject;

        #region Functional session

        public void EnterFunctionally()
        {
            lock (syncObject)
            {
                EnsureNotReserved();
                // Only the first enter (count going from 0 to 1) calls Initialize on the
                // functional target and clears the broken flag. Nested enters only count.
                if (functionalSessionCount == 0)
                {
                    functionalTarget.Initialize(0);
                    IsFunctionalSessionBroken = false;
                }

                // The count rises after Initialize, so if Initialize throws the count stays at 0
                // and a retry calls it again.
                ++functionalSessionCount;
            }
        }

        public bool TryEnterFunctionally()
        {
            lock (syncObject)
            {
                // The check and the enter run under one lock. Monitor locks are reentrant, so the
                // nested lock in EnterFunctionally does not block, and no reservation can slip in
                // between.
                if (IsReserved())
                {
                    return false;
                }

                EnterFunctionally();
                return true;
            }
        }

        /// <summary>
        /// The last leave returns the nodes to the default session, unless some node still has a
        /// session of its own.
        /// </summary>
        public bool LeaveFunctionally()
        {
            lock (syncObject)
            {
                // A leave without a matching enter returns false and leaves the count at 0.
                if (functionalSessionCount == 0)
                {
                    return false;
                }

                // Example: with a count of 2, one leave makes 1 and does nothing more. The next
                // leave makes 0, but Terminate is skipped if any node session still has a counter
                // other than 0.
                if (--functionalSessionCount == 0 && !nodeSessions.Any(s => s.Counter != 0))
                {
                    functionalTarget.Terminate(0);
                }

                return true;
            }
        }

        public uint FunctionalSessionCount
        {
            get
            {
                lock (syncObject)
                {
                    return functionalSessionCount;
                }
            }
        }

        /// <summary>
        /// True when a node left the extended session while the functional session held it.
        /// </summary>
        public bool IsFunctionalSessionBroken { get; private set; }

        /// <summary>
        /// A node of the connection left the extended session (reset or session timeout).
        /// </summary>
        public void LeavingPhysicalSession()
        {
            lock (syncObject)
            {
                // A node leaving the extended session only breaks things while the functional
                // session holds it. Otherwise the flag stays as it is.
                if (functionalSessionCount > 0)
                {
                    IsFunctionalSessionBroken = true;
                }
            }
        }

        /// <summary>
        /// The counters are zeroed without terminating anything. ResetAll calls this because a
        /// reset has already ended all sessions.
        /// </summary>
        public void ClearAllCounters()
        {
            lock (syncObject)
            {
                functionalSessionCount = 0;
                foreach (Session session in nodeSessions)
                {
                    session.ClearCounter();
                }
            }
        }

        public bool ChildSessionEnter(ISession session)
        {
            // True only when no functional session is held, which tells the node session to enter
            // and leave the extended session by itself.
            return functionalSessionCount == 0;
        }

        public bool ChildSessionLeave(ISession session)
        {
            return functionalSessionCount == 0;
        }

        #endregion Functional session

        #region Reservation

        public void Reserve(object reserver)
        {
            lock (syncObject)
            {
                // The current holder may reserve again. Anyone else gets a logged
                // SessionsReservedException.
                EnsureNotReserved(reserver);
                this.reserver = reserver;
            }
        }

        public bool Unreserve(object reserver)
        {
            lock (syncObject)
            {
                // Only the holder can release the reservation. An unreserved coordinator or a
                // different object returns false.
                if (this.reserver == null || this.reserver != reserver)
                {
                    return false;
                }

                this.reserver = null;
                return true;
            }
        }

        public bool IsReserved()
        {
            lock (syncObject)
            {
                return reserver != null;
            }
        }

        public void EnsureNotReserved()
        {
            lock (syncObject)
            {
                if (reserver != null)
                {
                    throw log.Both.Error(new SessionsReservedException(reserver));
                }
            }
        }

        /// <summary>
        /// Throws when somebody other than reserver holds the reservation.
        /// </summary>
        public void EnsureNotReserved(object reserver)
        {
            lock (syncObject)
            {
                // No reservation, or a reservation by this same reserver, passes.
                if (this.reserver != null && this.reserver != reserver)
                {
                    throw log.Both.Error(new SessionsReservedException(this.reserver));
                }
            }
        }

        #endregion Reservation

        #region Extended session pump

        /// <summary>
        /// The period is read only when the timer is created, so a change takes effect at the next
        /// start after a stop.
        /// </summary>
        public uint SessionPumpPeriod { get; set; }

        public bool IsExtendedSessionPumpActive
        {
            get
            {
                lock (syncObject)
                {
                    return pump != null;
                }
            }
        }

        public void StartExtendedSessionPump()
        {
            StartExtendedSessionPump(Timeout.Infinite);
        }

        /// <summary>
        /// Pumps for duration milliseconds (Timeout.Infinite: until stopped).
        /// </summary>
        public void StartExtendedSessionPump(int duration)
        {
            lock (syncObject)
            {
                // A repeated start only moves the deadline and keeps the running timer. Example:
                // duration 5000 ends the pump about five seconds from now, while Timeout.Infinite
                // uses MaxValue, which is never reached.
                pumpEnd = duration == Timeout.Infinite ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(duration);
                if (pump == null)
                {
                    pumpEnded.Reset();
                    // A due time of 0 sends the first tester present at once; later ticks follow
                    // every SessionPumpPeriod.
                    pump = new Timer(Pump, null, 0, (int)SessionPumpPeriod);
                }
            }
        }

        public void StopExtendedSessionPump(bool stopTesterPresent)
        {
            // The pump stops first. Stopping tester present then also stops the session handlers
            // of the application layer.
            StopPump();
            if (stopTesterPresent)
            {
                StopAllSessionHandlers();
            }
        }

        public void StopExtendedSessionPumpAsync(bool stopTesterPresent)
        {
            // Fire and forget: exceptions from the stop stay inside the returned task, which
            // nobody observes.
            System.Threading.Tasks.Task.Run(() => StopExtendedSessionPump(stopTesterPresent));
        }

        public bool WaitForPumpToEnd(int timeoutMs)
        {
            // Returns true at once when no pump is running, since the event is set then.
            return pumpEnded.WaitOne(timeoutMs);
        }

        private void Pump(object state)
        {
            // Ticks run on thread-pool threads. The tick that finds the deadline passed stops the
            // pump and sends nothing.
            if (DateTime.Now >= pumpEnd)
            {
                StopPump();
                return;
            }

            try
            {
                var testerPresent = new TesterPresentTask(GetAppLayer(), ConnectionToAddress<TesterAddress>.Instance.Get(connection),
                                                          ConnectionToAddress<BroadcastAddress>.Instance.Get(connection), TAType.Functional, true, 0);
                Run(testerPresent);
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so one failed tester present does not stop
                // the timer. An exception escaping a timer callback would end the process.
                log.Both.Error(e);
            }
        }

        private void StopPump()
        {
            lock (syncObject)
            {
                // Stopping twice is harmless: the second call finds no timer.
                if (pump == null)
                {
                    return;
                }

                // Timer.Dispose does not wait for a tick already running, so one last tester
                // present may still go out after this.
                pump.Dispose();
                pump = null;
                pumpEnded.Set();
            }
        }

        #endregion Extended session pump

        #region Functional services

        /// <summary>
        /// Resets all nodes functionally; their sessions are then all over.
        /// </summary>
        public void ResetAll(ECUResetSubfunction resetType, bool forceReset)
        {
            lock (syncObject)
            {
                // forceReset skips the reservation check, so a forced reset goes through even when
                // somebody holds the coordinator.
                if (!forceReset)
                {
                    EnsureNotReserved();
                }

                Run(new EcuResetTask(GetAppLayer(), TesterAddress, BroadcastAddress, TAType.Functional, false, (byte)resetType, 0));
                // The counters are cleared only after the reset task ran without throwing. If Run
                // throws, they stay as they were.
                ClearAllCounters();
            }
        }

        public void DisableBroadcast()
        {
            Run(new CommunicationControlTask(GetAppLayer(), FunctionalAddressInfo, CommunicationControlSubFunction.enableRxAndDisableTx,
                                             CommunicationTypeParameter.NetworkManagementCommunicationMessage, false, false, 0));
        }

        public void EnableBroadcast()
        {
            Run(new CommunicationControlTask(GetAppLayer(), FunctionalAddressInfo, CommunicationControlSubFunction.enableRxAndTx,
                                             CommunicationTypeParameter.NetworkManagementCommunicationMessage, false, false, 0));
        }

        public void DisableDtcSetting()
        {
            Run(new ControlDTCSettingTask(GetAppLayer(), FunctionalAddressInfo, false, DTCSettingType.Off, null, false, 0));
        }

        public void EnableDtcSetting()
        {
            Run(new ControlDTCSettingTask(GetAppLayer(), FunctionalAddressInfo, false, DTCSettingType.On, null, false, 0));
        }

        public void StopAllSessionHandlers()
        {
            GetAppLayer().StopAllSessionHandlers();
        }

        private ushort TesterAddress => ConnectionToAddress<TesterAddress>.Instance.Get(connection);

        private ushort BroadcastAddress => ConnectionToAddress<BroadcastAddress>.Instance.Get(connection);

        private AI FunctionalAddressInfo => new AI(TesterAddress, BroadcastAddress, TAType.Functional);

        private IDiagnosticServices GetAppLayer()
        {
            return CommunicationBroker.Instance.GetIso14229Internal(connection);
        }

        /// <summary>
        /// The task runs synchronously. A failed task with an exception rethrows it, while a failed
        /// task without one returns silently.
        /// </summary>
        private static void Run(ITask task)
        {
            using (var taskDriver = new TaskDriver(task))
            {
                taskDriver.Execute();
                if (task.State == TaskState.Failed && task.Exception != null)
                {
                    throw task.Exception;
                }
            }
        }

        #endregion Functional services

        public void Dispose()
        {
            StopPump();
            // Only sessions created so far are disposed, since the collection holds nodes that
            // were asked for.
            foreach (Session session in nodeSessions)
            {
                session.Dispose();
            }
        }

        /// <summary>
        /// The sessions of the nodes, each created the first time its node is asked for.
        /// </summary>
        internal sealed class NodeSessionCollection : ISessions
        {
            private readonly Func<INodeId, Session> createSession;
            private readonly Dictionary<INodeId, Session> sessions = new Dictionary<INodeId, Session>();

            public NodeSessionCollection(Func<INodeId, Session> createSession)
            {
                this.createSession = createSession;
            }

            public Session this[INodeId key]
            {
                get
                {
                    // Locking the dictionary makes concurrent first lookups of a node create
                    // exactly one session.
                    lock (sessions)
                    {
                        Session session;
                        if (!sessions.TryGetValue(key, out session))
                        {
                            session = createSession(key);
                            sessions.Add(key, session);
                        }

                        return session;
                    }
                }
            }

            ISession ISessions.this[INodeId key] => this[key];

            public IEnumerator<ISession> GetEnumerator()
            {
                lock (sessions)
                {
                    // The values are copied into a list under the lock, so enumeration is not
                    // disturbed when sessions are added meanwhile.
                    return sessions.Values.Cast<ISession>().ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
