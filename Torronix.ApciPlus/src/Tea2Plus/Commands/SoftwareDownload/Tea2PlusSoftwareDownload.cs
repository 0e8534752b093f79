/*
 * The Tea2Plus software download command: downloads the packages of a download specification into
 * their nodes over the command's connection. A package with a bootloader is programmed first in a
 * phase of its own, then the software phase programs every package's modules (see
 * ServerProgrammingTask and ProgrammingPhaseOneTask). Each phase runs pre-programming (functional
 * extended session, DTC setting off, normal communication off), programs the nodes one after the
 * other and ends with post-programming (hard reset of the programmed nodes, functional default
 * session). Execute runs on the calling thread; ExecuteAsync on a thread of its own, reporting
 * ProgressChanged while it runs and AsyncOpCompleted at the end. A started download is not
 * interrupted (stopping flash programming midway leaves nodes without software): CancelAsync
 * only makes the completion report Cancelled.
 * The nested AdvancedSequenceControl adds to SequenceControl whether the programming session is
 * entered over the original link before switching to DoIP; Programming (a node's link for
 * programming: the DoIP adapter, a ready direct connection, or the temporary connection opened to
 * the node) and PreProgramming (which pre-programming requests are sent) are used by the tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload
{
    public class Tea2PlusSoftwareDownload : ISoftwareDownload
    {
        private const int ProgressIntervalMs = 250;
        private static readonly DoubleLog log = new DoubleLog(typeof(Tea2PlusSoftwareDownload));

        private readonly object sync = new object();
        private SoftwareDownloadProgressChangedArgs lastProgress;
        private SoftwareDownloadAsyncCompletedArgs lastResult;
        private Thread worker;
        private volatile bool cancelRequested;

        public Tea2PlusSoftwareDownload()
        {
            SequenceControl = new SequenceControl();
            Priority = 0;
        }

        public Tea2PlusSoftwareDownload(IConnection connection)
            : this()
        {
            Connection = connection;
        }

        public IConnection Connection { get; set; }

        public ISequenceControl SequenceControl { get; set; }

        /// <summary>
        /// True: the first node that fails ends the download; false: the other nodes are still
        /// programmed (also when SequenceControl.ContinueDespiteError is set).
        /// </summary>
        public bool AbortOnNodeError { get; set; }

        public GetKeyForPrimaryBootloaderApproval GetKeyForPrimaryBootloaderApproval { get; set; }

        public IDownloadSpecification Specification { get; set; }

        public IFingerprint Fingerprint { get; set; }

        /// <summary>
        /// Only erases the memory of the modules; nothing is downloaded.
        /// </summary>
        public bool EraseMemoryOnly { get; set; }

        public int Priority { get; set; }

        public event SoftwareDownloadAsyncCompletedEvent AsyncOpCompleted;

        public event SoftwareDownloadProgressChangedEvent ProgressChanged;

        public ISoftwareDownloadResults Execute()
        {
            ServerProgrammingTask task = CreateTask();
            try
            {
                return Run(task, null);
            }
            finally
            {
                task.Dispose();
            }
        }

        public void ExecuteAsync(object userState)
        {
            ServerProgrammingTask task = CreateTask();
            lock (sync)
            {
                if (worker != null && worker.IsAlive)
                {
                    task.Dispose();
                    throw new InvalidOperationException("The software download is running already.");
                }

                cancelRequested = false;
                worker = new Thread(() => RunAsync(task, userState)) { IsBackground = true, Name = "Tea2Plus software download" };
                worker.Start();
            }
        }

        public void CancelAsync()
        {
            cancelRequested = true;
        }

        public ISoftwareDownloadProgress GetProgress()
        {
            lock (sync)
            {
                return new SoftwareDownloadProgress(lastProgress, lastResult);
            }
        }

        public void Dispose()
        {
            Thread running;
            lock (sync)
            {
                running = worker;
            }

            cancelRequested = true;
            running?.Join();
        }

        private ServerProgrammingTask CreateTask()
        {
            if (Connection == null)
            {
                throw new InvalidOperationException("The software download has no connection.");
            }

            if (Specification == null || Specification.Packages == null)
            {
                throw new InvalidOperationException("The software download has no specification.");
            }

            IDiagnosticServices appLayer = CommunicationBroker.Instance.GetIso14229Internal(Connection);
            ushort sa = ConnectionToAddress<TesterAddress>.Instance.Get(Connection);
            ISequenceControl sequenceControl = SequenceControl ?? new SequenceControl();
            bool abortOnNodeError = AbortOnNodeError && !sequenceControl.ContinueDespiteError;
            return new ServerProgrammingTask(appLayer, sa, abortOnNodeError, sequenceControl, Priority, Fingerprint as Fingerprint,
                                             Specification, EraseMemoryOnly, GetKeyForPrimaryBootloaderApproval);
        }

        /// <summary>
        /// Drives the task to its end and reports progress from a second thread meanwhile.
        /// </summary>
        private ISoftwareDownloadResults Run(ServerProgrammingTask task, object userState)
        {
            using (var done = new ManualResetEvent(false))
            {
                var reporter = new Thread(() => ReportProgress(task, userState, done)) { IsBackground = true, Name = "Tea2Plus software download progress" };
                reporter.Start();
                try
                {
                    using (var driver = new TaskDriver(task))
                    {
                        driver.Execute();
                    }
                }
                finally
                {
                    done.Set();
                    reporter.Join();
                }
            }

            ReportProgressOnce(task, userState);
            SoftwareDownloadResults results = task.GetResult();
            if (task.State == TaskState.Failed && AbortOnNodeError)
            {
                throw task.Exception ?? task.GetFirstException() ?? new Exception("The software download failed.");
            }

            return results;
        }

        private void RunAsync(ServerProgrammingTask task, object userState)
        {
            ISoftwareDownloadResults results = null;
            Exception error = null;
            try
            {
                results = Run(task, userState);
            }
            catch (Exception e)
            {
                error = log.Both.Error(e);
            }
            finally
            {
                task.Dispose();
            }

            var args = new SoftwareDownloadAsyncCompletedArgs(results, error, cancelRequested, userState);
            lock (sync)
            {
                lastResult = args;
            }

            AsyncOpCompleted?.Invoke(this, args);
        }

        private void ReportProgress(ServerProgrammingTask task, object userState, WaitHandle done)
        {
            while (!done.WaitOne(ProgressIntervalMs))
            {
                ReportProgressOnce(task, userState);
            }
        }

        private void ReportProgressOnce(ServerProgrammingTask task, object userState)
        {
            SoftwareDownloadProgressChangedArgs args;
            try
            {
                Progress progress = task.GetProgress();
                var items = task.PopProgressItems() as IEnumerable<ISoftwareDownloadNodeProgress>;
                var increment = new SoftwareDownloadProgressChangedArgs(items?.ToList(), progress.Percentage * 100, progress.Details as ISoftwareDownloadStage, userState);
                lock (sync)
                {
                    if (lastProgress != null && items == null && lastProgress.ProgressPartsPerTenThousand == increment.ProgressPartsPerTenThousand)
                    {
                        return;
                    }

                    var accumulated = lastProgress == null ? increment : (SoftwareDownloadProgressChangedArgs)lastProgress.Accumulate(increment);
                    args = new SoftwareDownloadProgressChangedArgs(accumulated.NodeProgress, accumulated.ProgressPartsPerTenThousand, accumulated.Stage, userState);
                    lastProgress = args;
                }
            }
            catch (Exception e)
            {
                log.Both.Error(e);
                return;
            }

            ProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// A sequence control that can also enter the programming session over the original link
        /// before the switch to DoIP.
        /// </summary>
        public class AdvancedSequenceControl : SequenceControl
        {
            public bool GotoProgrammingSessionBeforeSwitchToDoip { get; set; }
        }

        /// <summary>
        /// Which requests pre-programming sends besides entering the extended session.
        /// </summary>
        internal class PreProgramming
        {
            public bool DisableDtcSetting { get; set; } = true;

            public bool DisableNormalCommunication { get; set; } = true;
        }

        /// <summary>
        /// The link a node is programmed over: a ready direct connection, or a DoIP adapter over
        /// which a temporary connection is opened to the node (null for both: the original link).
        /// </summary>
        internal class Programming
        {
            public Programming(IDoipAdapter doipAdapter, IConnection connection)
            {
                DoipAdapter = doipAdapter;
                Connection = connection;
            }

            public IDoipAdapter DoipAdapter { get; }

            public IConnection Connection { get; }

            /// <summary>
            /// The connection opened to the node for programming; closed by DisconnectTemporary.
            /// </summary>
            public Connection TemporaryConnection { get; set; }

            public IDiagnosticServices GetAppLayer()
            {
                return Connection == null ? null : CommunicationBroker.Instance.GetIso14229Internal(Connection);
            }

            public void DisconnectTemporary()
            {
                Connection temporary = TemporaryConnection;
                TemporaryConnection = null;
                if (temporary == null)
                {
                    return;
                }

                try
                {
                    temporary.Close();
                }
                catch (Exception e)
                {
                    log.Both.Error(e);
                }
            }
        }
    }
}
