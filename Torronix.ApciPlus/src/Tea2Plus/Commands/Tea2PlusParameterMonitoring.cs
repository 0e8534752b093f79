/*
 * Tea2Plus parameter monitoring: reads the data identifiers of the monitored parameters from their
 * node every monitoring interval until Stop, and reports the parameters whose value (or read
 * error) changed, or every sample when AlwaysReportProgress is set. When a data identifier needs
 * security access, the access is opened once at the start (extended session, key from the
 * security source). The completion report carries the histories of all parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.ParameterMonitoring;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Architecture.ValueRecord;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Commands
{
    /// <summary>
    /// Monitoring runs on its own command thread. The histories list is shared with
    /// GetCurrentParametersHistories and guarded by locking on it. Each run replaces it with fresh
    /// histories aligned by index with the parameters.
    /// </summary>
    public class Tea2PlusParameterMonitoring : IParameterMonitoring, IFingerprintable
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus parameter monitoring");
        /// <summary>
        /// Serves both as the stop signal and as the wait between readings, so Stop or CancelAsync
        /// wake the loop at once instead of after a full interval.
        /// </summary>
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private List<ParameterHistory> histories = new List<ParameterHistory>();

        public Tea2PlusParameterMonitoring()
        {
            // Defaults are the lowest command priority and one reading per second.
            Priority = CommandThread.LowestPriority;
            MonitoringInterval = 1000;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public List<IParameter> Parameters { get; set; } = new List<IParameter>();

        public bool AlwaysReportProgress { get; set; }

        public bool ReportCompleteHistoryOnCompletion { get; set; }

        /// <summary>
        /// The time between two readings, in milliseconds.
        /// </summary>
        public uint MonitoringInterval { get; set; }

        public INode Node { get; set; }

        public ISecuritySource SecuritySource { get; set; }

        public IFingerprint Fingerprint { get; set; }

        public event MonitoringAsyncCompletedEvent AsyncOpCompleted;

        public event MonitoringProgressChangedEvent ProgressChanged;

        public ReadOnlyCollection<IParameterHistory> GetCurrentParametersHistories()
        {
            // Returns a list copied under the lock, so it does not change when a later run
            // replaces histories. The history objects in it are the live ones.
            lock (histories)
            {
                return histories.Cast<IParameterHistory>().ToList().AsReadOnly();
            }
        }

        public void ExecuteAsync(object userState)
        {
            // Cleared first so a Stop from an earlier run does not end this one after its first
            // reading.
            stopped.Reset();
            thread.Start(() => Run(userState),
                         (result, error, cancelled) => AsyncOpCompleted?.Invoke(this, new MonitoringAsyncCompletedEventArgs(result, error, cancelled, userState)));
        }

        public void Stop()
        {
            // The loop finishes its current pass, then leaves security access, and Run returns the
            // histories.
            stopped.Set();
        }

        public void CancelAsync()
        {
            // Cancel marks the thread and Set wakes the wait. The loop checks the cancel flag only
            // after that wait, so a pass in progress still completes.
            thread.Cancel();
            stopped.Set();
        }

        private ParameterMonitoringResult Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            if (Node == null)
            {
                throw new InvalidOperationException("The parameter monitoring has no node.");
            }

            // The node id must be a Tea2Plus id; any other id type throws InvalidCastException
            // here.
            var nodeId = (ITea2PlusNodeId)Node.Id;
            // Bindings are resolved once per run. A parameter without a binding is not dropped; it
            // records an error on each pass.
            var readings = Parameters.Select(p => new KeyValuePair<IParameter, IDIDParameterBinding>(p, ParameterWriter.GetBinding(p, nodeId))).ToList();
            lock (histories)
            {
                // Rebuilt per run so that index i of histories, readings and Parameters refers to
                // the same parameter.
                histories = Parameters.Select(p => new ParameterHistory(p, AlwaysReportProgress, ReportCompleteHistoryOnCompletion)).ToList();
            }

            IDiagnosticServices appLayer = CommandTasks.GetAppLayer(connection);
            ushort sa = CommandTasks.GetTesterAddress(connection);
            // Takes the highest read access level among bound parameters: levels 0, 1 and 3 give
            // 3. With no bindings, DefaultIfEmpty yields 0, and no session or security request is
            // sent.
            byte accessLevel = readings.Where(r => r.Value != null).Select(r => r.Value.ReadAccessLevel).DefaultIfEmpty().Max();
            if (accessLevel != 0)
            {
                // Session and security access run before the try, so a failure in either ends the
                // run without the leave request below. The key from GetSecurityData is fetched
                // only after the session request has gone out.
                CommandTasks.Run(new CoordinatedSessionControlTask(appLayer, sa, nodeId.PhysicalAddress, TAType.Physical, false, SessionType.ExtendedDiagnosticSession, Priority));
                CommandTasks.Run(new CoordinatedSecurityControlTask(GetSecurityData(accessLevel), appLayer, sa, nodeId.PhysicalAddress, TAType.Physical, false,
                                                                    accessLevel, SecurityMode.Enter, Fingerprint, new[] { DataIdentifier.applicationDataFingerprint }, Priority));
            }

            try
            {
                // At least one pass always runs. After each pass the loop waits one interval and
                // stops once Stop or CancelAsync has been called.
                do
                {
                    var changes = new Dictionary<IParameter, MonitorSample>();
                    for (int i = 0; i < readings.Count; i++)
                    {
                        ParameterHistory history = histories[i];
                        // Sample never throws, so one unreadable parameter does not end
                        // monitoring.
                        if (Sample(appLayer, sa, nodeId.PhysicalAddress, readings[i].Key, readings[i].Value, history))
                        {
                            changes[readings[i].Key] = history.LatestChange;
                        }
                    }

                    // Progress is raised only when some history reported a change, always with 0
                    // percent.
                    if (changes.Count > 0)
                    {
                        ProgressChanged?.Invoke(this, new MonitoringProgressChangedEventArgs(changes, 0, userState));
                    }
                }
                while (!stopped.WaitOne((int)MonitoringInterval) && !thread.IsCancelRequested);
            }
            finally
            {
                // Runs even when a ProgressChanged handler throws, so the access opened above is
                // still left. No security data is needed to leave.
                if (accessLevel != 0)
                {
                    CommandTasks.Run(new CoordinatedSecurityControlTask(null, appLayer, sa, nodeId.PhysicalAddress, TAType.Physical, false,
                                                                        accessLevel, SecurityMode.Leave, Fingerprint, new[] { DataIdentifier.applicationDataFingerprint }, Priority));
                }
            }

            // The result holds this run's histories list itself.
            return new ParameterMonitoringResult(histories);
        }

        /// <summary>
        /// Reads one parameter and adds the sample; true when it is to be reported.
        /// </summary>
        private bool Sample(IDiagnosticServices appLayer, ushort sa, ushort ta, IParameter parameter, IDIDParameterBinding binding, ParameterHistory history)
        {
            // Any failure, whether a missing binding, a read error or an unexpected value type, is
            // stored as an error sample instead of leaving the method.
            try
            {
                if (binding == null)
                {
                    throw new InvalidOperationException($"Parameter {parameter.Id} has no data identifier.");
                }

                byte[] data = CommandTasks.ReadDataByIdentifier(appLayer, sa, ta, binding.DataIdentifier, Priority);
                // The parameter's value is cloned as a template, so parameter.Value itself is
                // never changed.
                var value = (Tea2PlusValueRecord)((Tea2PlusValueRecord)parameter.Value).Clone();
                // Extra response bytes are cut off: a 6-byte response with a StorageDataSize of 4
                // keeps the first 4. Byte order comes from the binding.
                value.SetData(data.Take(value.StorageDataSize).ToArray(), new DataLayout(binding.IsBigEndian));
                // Samples are stamped with local time.
                return history.AddSample(value, DateTime.Now);
            }
            catch (Exception e)
            {
                return history.AddSample(e, DateTime.Now);
            }
        }

        private ISecurityData GetSecurityData(byte accessLevel)
        {
            // Security data is looked up by MSW part number only. A null part number skips the
            // source and leads straight to the exception, as does a missing source, entry or
            // level.
            string msw = Node.MswPartnumber;
            IDictionary<string, LevelSecurityData> securityData = msw != null ? SecuritySource?.GetSecurityData(new[] { msw }) : null;
            if (securityData == null || !securityData.ContainsKey(msw) || !securityData[msw].Contains(accessLevel))
            {
                throw new SecurityDataMissingException(AccessOperation.ReadDid, 0, accessLevel, msw, Node.Id);
            }

            return securityData[msw][accessLevel];
        }
    }
}
