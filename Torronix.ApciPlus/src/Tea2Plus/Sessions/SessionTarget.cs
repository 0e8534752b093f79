/*
 * Moves one diagnostic target over a connection into the extended session or back to the default
 * session, and times each move. Initialize and Terminate each clock a start point, run a
 * DiagnosticSessionControlTask through a TaskDriver, then clock an end point and record a
 * measurement. The monitor and its point and measurement indexes are static and shared by all
 * instances. Returning to the default session may be wrapped so the original bus speed is
 * restored.
 */
using System;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Architecture.Sessions;
using Torronix.ApciPlus.Utilities;
using IDiagnosticServices = Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer.IDiagnosticServices;
using ITask = Torronix.ApciPlus.Architecture.Tasks.ITask;
using TaskState = Torronix.ApciPlus.Architecture.Tasks.TaskState;

namespace Torronix.ApciPlus.Tea2Plus.Sessions
{
    abstract class SessionTarget : ISessionTarget
    {
        private readonly TAType taType;
        private UInt16 targetAddress;

        /// <summary>
        /// Indexes into the shared monitor, reserved once by InitMonitoring; until then they all
        /// stay 0.
        /// </summary>
        private static int initializationStart, initializationEnd, initialization;
        private static int terminationStart, terminationEnd, termination;
        private static TaskDriver.Monitoring driverMonitoring;
        internal readonly IConnection connection;
        /// <summary>
        /// SessionManager assigns this before creating targets. While it is null, InitMonitoring
        /// reserves nothing and retries on the next construction, and Clock and AddMeasurement do
        /// nothing.
        /// </summary>
        internal static TimeMonitor Monitor = null;
        internal static bool isMonitoringInitialized = false;
        private const String InitializationName = "Node session, Initialize";
        private const String TerminationName = "Node session, Terminate";

        protected SessionTarget(IConnection connection, TAType taType, UInt16 targetAddress)
        {
            InitMonitoring();
            this.connection = connection;
            this.taType = taType;
            this.targetAddress = targetAddress;
        }

        private static void InitMonitoring()
        {
            if (isMonitoringInitialized || Monitor == null)
            {
                return;
            }

            isMonitoringInitialized = true;
            // Reserves four points after the existing ones and two measurements after theirs. For
            // example, with 3 points and 1 measurement present, the points become 3, 4, 5 and 6,
            // the measurements 1 and 2, and Extend(4, 2) grows the monitor to cover them.
            var no = Monitor.NoOfPoints;
            initializationStart = no++;
            initializationEnd = no++;
            terminationStart = no++;
            terminationEnd = no;
            no = Monitor.NoOfMeasurements;
            initialization = no++;
            termination = no;
            Monitor.Extend(4, 2);
            Monitor.SetName(initialization, InitializationName, initializationStart, initializationEnd);
            Monitor.SetName(termination, TerminationName, terminationStart, terminationEnd);
            driverMonitoring = TaskDriver.AddMonitoring(Monitor);
        }

        private static void Clock(int point)
        {
            if (Monitor != null && Monitor.IsOn)
            {
                Monitor.Clock(point);
            }
        }

        private static void AddMeasurement(int measurement, int start, int end)
        {
            if (Monitor != null && Monitor.IsOn)
            {
                Monitor.Add(measurement, start, end);
            }
        }

        /// <summary>
        /// Resolves the ISO 14229 application layer and the tester address from the connection,
        /// builds a session control task for the requested session type, runs it through a
        /// TaskDriver and checks its final state.
        /// </summary>
        private void GotoSession(SessionType sessionType, int priority)
        {
            var appLayer = CommunicationBroker.Instance.GetIso14229Internal(this.connection);
            ITask sessionTask;
            if (sessionType == SessionType.DefaultSession)
            {
                var diagnosticSessionControlTask =
                    new DiagnosticSessionControlTask(appLayer, ConnectionToAddress<TesterAddress>.Instance.Get(this.connection),
                                                     this.targetAddress, this.taType, false, sessionType, priority)
                        {
                            TimeMonitor = Monitor
                        };
                // Only the return to the default session may be wrapped to restore the bus speed;
                // the extended session always uses the plain task.
                sessionTask = GetOriginalBusSpeedTaskIfApplicable(appLayer, diagnosticSessionControlTask);
            }
            else
            {
                sessionTask =
                    new DiagnosticSessionControlTask(appLayer, ConnectionToAddress<TesterAddress>.Instance.Get(this.connection),
                                                     this.targetAddress, this.taType, false, sessionType, priority)
                        {
                            TimeMonitor = Monitor
                        };
            }

            using (var taskDriver = new TaskDriver(sessionTask))
            {
                taskDriver.ManualMonitorSetup = true;
                taskDriver.SetupMonitoring(driverMonitoring);
                taskDriver.Execute();
                // Any state other than Completed becomes an exception, so the caller skips its end
                // point and measurement.
                if (sessionTask.State != TaskState.Completed)
                {
                    throw sessionTask.Exception;
                }
            }
        }

        /// <summary>
        /// Translates the connection's original bus speed into an identifier for a
        /// DefaultBusSpeedTask wrapping the session task. Any exception from the lookup,
        /// translation or construction is swallowed, and the unwrapped session task is returned
        /// instead.
        /// </summary>
        private static ITask GetOriginalBusSpeedTaskIfApplicable(IDiagnosticServices appLayer, DiagnosticSessionControlTask sessionTask)
        {
            ITask task;
            try
            {
                var originalBaudrateIdentifier =
                    ServiceTask.Translate(
                        CommunicationBroker.Instance.GetConnection(appLayer).OriginalBusSpeed);
                task = new DefaultBusSpeedTask(sessionTask, false, originalBaudrateIdentifier, 0)
                       {
                           TimeMonitor = Monitor
                       };
            }
            catch
            {
                task = sessionTask;
            }

            return task;
        }

        /// <summary>
        /// Extended session, timed between the two initialization points.
        /// </summary>
        public void Initialize(int priority)
        {
            Clock(initializationStart);
            GotoSession(SessionType.ExtendedDiagnosticSession, priority);
            Clock(initializationEnd);
            AddMeasurement(initialization, initializationStart, initializationEnd);
        }

        /// <summary>
        /// Default session, timed between the two termination points.
        /// </summary>
        public void Terminate(int priority)
        {
            Clock(terminationStart);
            GotoSession(SessionType.DefaultSession, priority);
            Clock(terminationEnd);
            AddMeasurement(termination, terminationStart, terminationEnd);
        }
    }
}
