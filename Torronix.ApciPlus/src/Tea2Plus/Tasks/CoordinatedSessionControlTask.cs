/*
 * Changes the session of a node through the session manager, so that users of the same node share
 * its extended session: entering the extended session counts one more user of the node's session
 * (the first one makes the node change), leaving it counts one less (the last one returns the node
 * to the default session). A reserver enters and leaves as the holder of the reservation. Other
 * sessions (programming) are requested from the node directly, with the reset times the node may
 * need to answer.
 */
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Sessions;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// A Task rather than a ServiceTask: the extended and default sessions go through the
    /// connection's SessionCoordinator, and only other session types start an inner
    /// DiagnosticSessionControlTask.
    /// </summary>
    internal class CoordinatedSessionControlTask : Task
    {
        /// <summary>
        /// Only the first constructor sets appLayer and sa; the other two set provider instead, and
        /// AppLayer picks whichever is present.
        /// </summary>
        private readonly IDiagnosticServices appLayer;
        private readonly IApplicationLayerProvider provider;
        private readonly ushort sa;
        private readonly ushort ta;
        private readonly TAType taType;
        private readonly bool suppressPositiveResponse;
        private readonly SessionType sessionType;
        /// <summary>
        /// Set only by the third constructor and passed on only when a provider is present.
        /// </summary>
        private readonly MaximumResetTimes maximumResetTimes;
        private readonly object reserver;
        /// <summary>
        /// Set only by the second constructor; otherwise false, so plain Enter and Leave are used.
        /// </summary>
        private readonly bool isReserved;

        public CoordinatedSessionControlTask(IDiagnosticServices appLayer, ushort sa, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType, int priority)
            : base(priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.ta = ta;
            this.taType = taType;
            this.suppressPositiveResponse = suppressPositiveResponse;
            this.sessionType = sessionType;
            ProgressTracker = new BinaryProgressTracker();
        }

        /// <summary>
        /// With isReserved, the session is entered and left as reserver, the holder of the
        /// reservation.
        /// </summary>
        public CoordinatedSessionControlTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType, int priority,
                                             object reserver, bool isReserved)
            : base(priority)
        {
            this.provider = provider;
            this.ta = ta;
            this.taType = taType;
            this.suppressPositiveResponse = suppressPositiveResponse;
            this.sessionType = sessionType;
            this.reserver = reserver;
            this.isReserved = isReserved;
            ProgressTracker = new BinaryProgressTracker();
        }

        public CoordinatedSessionControlTask(IApplicationLayerProvider provider, ushort ta, TAType taType, bool suppressPositiveResponse, SessionType sessionType,
                                             MaximumResetTimes maximumResetTimes, int priority)
            : base(priority)
        {
            this.provider = provider;
            this.ta = ta;
            this.taType = taType;
            this.suppressPositiveResponse = suppressPositiveResponse;
            this.sessionType = sessionType;
            this.maximumResetTimes = maximumResetTimes;
            ProgressTracker = new BinaryProgressTracker();
        }

        /// <summary>
        /// When a provider is present, its ApplicationLayer is read each time this property is
        /// used.
        /// </summary>
        private IDiagnosticServices AppLayer => provider != null ? provider.ApplicationLayer : appLayer;

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            IConnection connection = CommunicationBroker.Instance.GetConnection(AppLayer);
            // The coordinator belongs to the connection behind the application layer, so all tasks
            // on that connection share it.
            SessionCoordinator coordinator = SessionManager.Instance.SessionCoordinators[connection];
            // For these two session types nothing is sent here: the default session means leaving
            // the shared extended session, and the coordinator decides when the node actually
            // changes.
            if (sessionType == SessionType.ExtendedDiagnosticSession || sessionType == SessionType.DefaultSession)
            {
                bool enter = sessionType == SessionType.ExtendedDiagnosticSession;
                // Functional addressing goes to the coordinator as a whole, and the reserver is
                // not used.
                if (taType == TAType.Functional)
                {
                    if (enter)
                    {
                        coordinator.EnterFunctionally();
                    }
                    else
                    {
                        coordinator.LeaveFunctionally();
                    }
                }
                else
                {
                    // The node's session is looked up by a Tea2PlusNodeId made from ta.
                    ISession session = coordinator.NodeSessions[new Tea2PlusNodeId(ta)];
                    // Four cases, for example: isReserved true with the default session calls
                    // LeaveReserved(reserver), and isReserved false with the extended session
                    // calls Enter().
                    if (enter && isReserved)
                    {
                        session.EnterReserved(reserver);
                    }
                    else if (enter)
                    {
                        session.Enter();
                    }
                    else if (isReserved)
                    {
                        session.LeaveReserved(reserver);
                    }
                    else
                    {
                        session.Leave();
                    }
                }

                Set(TaskState.Completed);
                return;
            }

            // With a provider the tester address comes from it; otherwise it is the sa passed to
            // the first constructor.
            ushort testerAddress = provider != null ? provider.TesterAddress : sa;
            // Only the provider form passes maximumResetTimes; with the app layer form the node
            // gets no reset times.
            var sessionTask = provider != null
                                  ? new DiagnosticSessionControlTask(provider, ta, taType, suppressPositiveResponse, sessionType, maximumResetTimes, Priority)
                                  : new DiagnosticSessionControlTask(appLayer, testerAddress, ta, taType, suppressPositiveResponse, sessionType, Priority);
            // The inner task reports to this task's time monitor.
            sessionTask.TimeMonitor = TimeMonitor;
            // The driver runs the inner task in Execute and is disposed afterwards; the inner
            // task's state is read only after that.
            using (var taskDriver = new TaskDriver(sessionTask))
            {
                taskDriver.Execute();
            }

            // Only Failed is passed on with the inner task's exception; every other final state
            // marks this task Completed.
            if (sessionTask.State == TaskState.Failed)
            {
                Set(sessionTask.Exception);
            }
            else
            {
                Set(TaskState.Completed);
            }
        }
    }
}
