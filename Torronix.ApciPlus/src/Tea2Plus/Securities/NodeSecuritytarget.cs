/*
 * Unlocks security access on one node and times it. Initialize clocks a start point, builds a
 * SecurityTask for the node's physical address and runs it through a TaskDriver. On success it
 * clocks an end point and records a measurement; on failure the end point is skipped. The monitor
 * and its indexes are static and shared by every instance. SecurityManager assigns the monitor,
 * and the indexes are reserved by the first instance built while it is set.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Utilities;
using Connection = Torronix.ApciPlus.Communication.Connection;
using Security = Torronix.ApciPlus.Architecture.Security.Security;
using TaskState = Torronix.ApciPlus.Architecture.Tasks.TaskState;

namespace Torronix.ApciPlus.Tea2Plus.Securities
{
    internal class NodeSecurityTarget : ISecurityTarget
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(NodeSecurityTarget));
        /// <summary>
        /// While null, no indexes are reserved, InitMonitoring retries on each construction, and
        /// clocking does nothing.
        /// </summary>
        internal static ITimeMonitor Monitor = null;
        internal static Boolean isMonitoringInitialized = false;
        private readonly Connection connection;

        private readonly Tea2PlusNodeId nodeId;
        private readonly Tea2PlusNode node;
        /// <summary>
        /// Tester address passed in by SecurityManager; it goes to the security task together with
        /// the node's physical address.
        /// </summary>
        private readonly UInt16 SA;
        private const String InitializationName = "Node security, Initialize";
        private const String TerminationName = "Node security, Terminate";

        private static int initializationStart, initializationEnd, initialization;
        private static int terminationStart, terminationEnd, termination;
        private static TaskDriver.Monitoring driverMonitoring;

        public NodeSecurityTarget(UInt16 SA, Connection connection, Tea2PlusNodeId nodeId, Tea2PlusNode node, int priority)
        {
            InitMonitoring();
            this.connection = connection;
            this.nodeId = nodeId;
            this.node = node;
            this.SA = SA;
        }

        private static void InitMonitoring()
        {
            if (isMonitoringInitialized || Monitor == null)
            {
                return;
            }

            isMonitoringInitialized = true;
            // Four points follow the existing ones and two measurements follow theirs. For
            // example, with 5 points and 2 measurements present, the points become 5 to 8 and the
            // measurements 2 and 3.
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

        private void GotoSecurity(ISecurityData securityData, Byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, int priority)
        {
            // The byte is cast to SecurityAccessLevel and must match a defined member; otherwise a
            // logged AccessLevelNotSupportedException is thrown before anything is sent.
            if (!Enum.IsDefined(typeof(SecurityAccessLevel), (SecurityAccessLevel)securityLevel))
            {
                throw log.Both.Error(new Error.AccessLevelNotSupportedException(securityLevel));
            }

            var appLayer = CommunicationBroker.Instance.GetIso14229Internal(this.connection);
            // False only for levels 11, 13, 15 and 17 and true for every other accepted level; for
            // example, level 13 gives false.
            Boolean useEncryptedWriteFingerprint = !(securityLevel == 11 || securityLevel == 13 || securityLevel == 15 || securityLevel == 17);

            // The node is addressed through node.Id, not the nodeId field, and the shared monitor
            // is attached before execution.
            SecurityTask securityTask = Tea2Plus.Tasks.Helper.CreateSecurityTask(appLayer, this.SA, this.node.Id.PhysicalAddress, securityData, fingerprint, dids, priority, useEncryptedWriteFingerprint);
            securityTask.TimeMonitor = Monitor;

            using (var taskDriver = new TaskDriver(securityTask))
            {
                taskDriver.ManualMonitorSetup = true;
                taskDriver.SetupMonitoring(driverMonitoring);
                taskDriver.Execute();
                // A failed task is reported by the most specific exception available: first the
                // task's own, then the first one GetFirstException finds, and otherwise a generic
                // one.
                if (securityTask.State != TaskState.Completed)
                {
                    if (securityTask.Exception != null)
                    {
                        throw securityTask.Exception;
                    }
                    Exception theException = securityTask.GetFirstException();
                    if (theException != null)
                    {
                        throw theException;
                    }
                    throw new Exception("Unknown reason for Security task to fail.");
                }
            }
        }

        public void Initialize(ISecurityData securityData, Byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, int priority)
        {
            Clock(initializationStart);
            GotoSecurity(securityData, securityLevel, fingerprint, dids, priority);
            Clock(initializationEnd);
            AddMeasurement(initialization, initializationStart, initializationEnd);
        }

        /// <summary>
        /// Sends no request and ignores its arguments. The two termination points are clocked back
        /// to back, so the measurement covers only the time between those calls.
        /// </summary>
        public void Terminate(ISecurityData securityData, Byte securityLevel, IFingerprint fingerprint, IEnumerable<DataIdentifier> dids, int priority)
        {
            Clock(terminationStart);
            Clock(terminationEnd);
            AddMeasurement(termination, terminationStart, terminationEnd);
        }
    }
}
