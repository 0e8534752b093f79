/*
 * Copies a list of local files onto one node as a single sequential task set. The constructor
 * queues the steps in order: an optional direct-link setup stage, entering the extended session,
 * one shielded transfer per file, returning to the standard session, and a final step that closes
 * the direct link. Setup checks that no default session is active, then finds or connects to the
 * entity and switches to it. Every child task shares one FileTransferAppLayerProvider, so swapping
 * its application layer in the setup stage redirects all later steps. GetResult and GetProgress
 * read the child tasks to report per-file outcomes and overall progress.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Net;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.DoIP.Entities;
using Torronix.ApciPlus.DoIP.Iso13400;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Sessions;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class FileTransferTask : SequentialTaskSet
    {
        /// <summary>
        /// Sum of all file sizes, read once in the constructor; it is the divisor in GetProgress.
        /// </summary>
        public ulong BytesToTransfer { get; }
        private readonly Tea2PlusNode node;
        private readonly bool abortOnFileError;
        private readonly IFileTransferControl control;
        private readonly IFileTransferSpecification specification;
        /// <summary>
        /// Handed only to the coordinated session tasks used when the direct link is not requested.
        /// </summary>
        private readonly object reserver;
        /// <summary>
        /// Shared by this task and every child task, so a change of application layer here is seen
        /// by all of them.
        /// </summary>
        private FileTransferAppLayerProvider provider;

        /// <summary>
        /// Set only when discovery runs (no configured address); otherwise it stays null, which
        /// EvaluateEnterExtendedSession handles with ?. and an empty list.
        /// </summary>
        private DoipEntityResult doipEntityResult = null;
        private static readonly DoubleLog Log = new DoubleLog(typeof(FileTransferTask));

        /// <summary>
        /// Keeps a swappable current application layer next to the one given at construction;
        /// OriginalConnection and DoipAdapter always derive from the original, even after a switch.
        /// </summary>
        internal class FileTransferAppLayerProvider : IApplicationLayerProvider
        {
            private IDiagnosticServices applicationLayer;
            private IDiagnosticServices originalApplicationLayer;

            public FileTransferAppLayerProvider(IDiagnosticServices applicationLayer, ushort sa)
            {
                this.applicationLayer = applicationLayer;
                this.originalApplicationLayer = applicationLayer;
                // The initial tester address is the sa passed in; it is only looked up from a
                // connection once the layer is replaced.
                TesterAddress = sa;
            }

            public IDiagnosticServices ApplicationLayer
            {
                get
                {
                    return applicationLayer;
                }

                // Replacing the layer also recomputes TesterAddress from the new layer's
                // connection, so requests use the source address of the active link.
                set
                {
                    applicationLayer = value;
                    var connection = CommunicationBroker.Instance.GetConnection(applicationLayer);
                    TesterAddress = ConnectionToAddress<TesterAddress>.Instance.Get(connection);
                }
            }

            public ushort TesterAddress { get; private set; }

            public IDoipAdapter DoipAdapter
            {
                get
                {
                    var result = OriginalConnection.Adapter as IDoipAdapter;
                    if (result == null)
                    {
                        // Thrown whenever the original connection's adapter does not implement
                        // IDoipAdapter.
                        throw Log.Both.Error(new DoipNotSupportedByAdapterException(OriginalConnection.Adapter));
                    }

                    return result;
                }
            }

            public IConnection OriginalConnection
            {
                get
                {
                    return CommunicationBroker.Instance.GetConnection(originalApplicationLayer);
                }
            }

            /// <summary>
            /// Filled by CreateTcpConnection; DoipConnection is set back to null by CloseDoip.
            /// </summary>
            public IDiagnosticServices DoipAppLayer { get; set; }
            public IConnection DoipConnection { get; set; }

        }

        /// <summary>
        /// The order of the Add calls is the execution order. File sizes are read here, so every
        /// tester file must already exist when the task is built.
        /// </summary>
        public FileTransferTask(IDiagnosticServices appLayer, ushort sa, Tea2PlusNode node, bool abortOnFileError, IFileTransferControl control, IFileTransferSpecification specification, object reserver, int priority) : base(priority)
        {
            this.node = node;
            this.abortOnFileError = abortOnFileError;
            this.control = control;
            this.specification = specification;
            this.reserver = reserver;

            InitiateApplicationLayerProvider(appLayer, sa);

            AddInitiation();

            AddGotoExtendedSessionTask();

            foreach (var entity in specification.Files)
            {
                var fileSize = (ulong)FileSystem.GetFileSize(entity.TesterFilePath);
                BytesToTransfer += fileSize;
                // The shield consults ReportFailedAsCompleted, which returns true unless
                // abortOnFileError is set, and the same answer applies to every file.
                var task = new Shield<SingleFileTransferTask>(new SingleFileTransferTask(provider, node, entity, fileSize, priority), ReportFailedAsCompleted);
                Add(task);
            }

            AddGotoDefaultSessionTask();

            // Runs last and closes the direct connection if one was opened.
            Add(new Cliff(this, CleanUp));
        }

        /// <summary>
        /// Does nothing unless the direct link is requested. Otherwise it either discovers the
        /// entity and connects to its address, or connects straight to the configured address.
        /// </summary>
        private void AddInitiation()
        {
            if (!IsUsingDoip)
            {
                return;
            }

            // Queued first, so the run fails before any connection is made if the node already has
            // an active session.
            var evaluateDoipDelegate = new Cliff(this, EnsureDefaultSession);
            Add(evaluateDoipDelegate);

            // Read while the task is being built, so an adapter without direct-link support makes
            // the constructor throw.
            var adapter = DoipAdapter;
            if (control.TcpIpForDoip == null)
            {
                var doipEntityRequestTask = new DoipEntityRequestTask(adapter, null, new DoipEntityRequestProperties(EntityRequestProperty.None), 1000, Priority, null, GetParentConnection());
                Add(doipEntityRequestTask);

                var waitTask = new WaitForTcpTask(Priority);

                // The bridge runs EvaluateDoip with both tasks once discovery finishes, giving
                // waitTask its connection before waitTask runs.
                Add(new Bridge<DoipEntityRequestTask, WaitForTcpTask>(doipEntityRequestTask, waitTask, EvaluateDoip));
                Add(waitTask);
            }
            else
            {
                var waitTask = new WaitForTcpTask(Priority);
                // Opens the connection to the configured address just before waitTask runs.
                Add(new Cliff<WaitForTcpTask>(waitTask, CreateTcpConnection));
                Add(waitTask);
            }

            // Runs after the link is up so that the session and file tasks queued next use it.
            Add(new Cliff(this, SwitchToDoipIfExists));
        }

        private void EnsureDefaultSession()
        {
            // If no coordinator is returned for the original connection, the ?. makes the check
            // pass.
            var defaultSession = SessionManager.Instance.SessionCoordinators[provider.OriginalConnection]?.NodeSessions[node.Id];
            if (defaultSession != null && defaultSession.IsActive)
            {
                throw new SessionActiveException(defaultSession);
            }
        }


        private bool IsUsingDoip
        {
            get
            {
                return control != null && control.UseDoip;
            }
        }

        private void CreateTcpConnection(WaitForTcpTask waitTask)
        {
            CreateTcpConnection(waitTask, control.TcpIpForDoip);
        }

        /// <summary>
        /// If no connection was made, the provider keeps using the original application layer.
        /// </summary>
        private void SwitchToDoipIfExists()
        {
            if (provider.DoipAppLayer != null)
            {
                provider.ApplicationLayer = provider.DoipAppLayer;
            }
        }

        private void EvaluateDoip(DoipEntityRequestTask doipEntityRequestTask, WaitForTcpTask waitTask)
        {
            doipEntityResult = doipEntityRequestTask.GetResult();
            // Prefers the entity whose logical address equals the node's physical address, else
            // accepts a sole responder. With node 0x20, responders 0x10 and 0x20 give 0x20, and a
            // single responder 0x30 gives 0x30. With several responders and no match,
            // SingleOrDefault throws.
            var result = doipEntityResult.SingleOrDefault(r => r.LogicalAddress == node.Id.PhysicalAddress) ?? doipEntityResult.SingleOrDefault();
            if (result == null)
            {
                var ids = doipEntityResult.Select(r => r.LogicalAddress);

                var exception = Log.Both.Error(new NodeNotFoundOnDoipException(node.Id.PhysicalAddress, ids, null));
                // Reports the failure through Set and returns without giving waitTask a
                // connection.
                Set(exception);
                return;
            }

            CreateTcpConnection(waitTask, result.Ip);
        }

        /// <summary>
        /// Clones the adapter's default settings so that adding this direct address does not touch
        /// those defaults. It then connects, starts the application log under the parent connection
        /// and reserves the new connection's session coordinator for this task. Finally it
        /// publishes the layer and connection on the provider and hands the connection to waitTask.
        /// </summary>
        private void CreateTcpConnection(WaitForTcpTask waitTask, IPAddress ipAddress)
        {
            var doipAdapter = provider.DoipAdapter;
            var adapterSettings =
                doipAdapter.GetDefaultAdapterSettings(Iso13400NetworkLayer.Protocol).Clone() as IAdapterSettings;
            var doipSettings = new DoipDirectCommunicationSetting(ipAddress);
            var settings = new ConnectionSettings(adapterSettings, doipSettings);
            var connection = doipAdapter.Connect(settings);
            LogOffice.ApplicationLog.Start(GetParentConnection(), connection);

            SessionManager.Instance.SessionCoordinators[connection].Reserve(this);

            var broker = CommunicationBroker.Instance;
            provider.DoipAppLayer = broker.GetIso14229Internal(connection);
            provider.DoipConnection = connection;
            waitTask.SetConnection(connection);
        }

        private IConnection GetParentConnection()
        {
            return provider.OriginalConnection;
        }

        public IDoipAdapter DoipAdapter
        {
            get
            {
                return provider.DoipAdapter;
            }
        }

        private bool ReportFailedAsCompleted(SingleFileTransferTask task)
        {
            return !abortOnFileError;
        }

        private void InitiateApplicationLayerProvider(IDiagnosticServices appLayer, ushort sa)
        {
            provider = new FileTransferAppLayerProvider(appLayer, sa);
        }

        /// <summary>
        /// Returns null while the task is still running. If the whole set failed, it rethrows the
        /// first failure. Otherwise every file gets a result, carrying an exception when that
        /// file's transfer failed but was tolerated.
        /// </summary>
        public FileTransferResults GetResult()
        {
            if (!IsDone())
            {
                return null;
            }

            if (State == TaskState.Failed)
            {
                var failedTask = GetFirstFailedTask();
                // A failed child task set may not hold its own exception, so the first exception
                // inside it is used.
                var exception = failedTask?.Exception ?? (failedTask as TaskSet)?.GetFirstException();
                if (exception != null)
                {
                    throw exception;
                }

                throw new Exception("Unexpected failure.");
            }

            var fileResults = new List<IFileTransferEntityResult>();
            foreach (var entity in specification.Files)
            {
                Exception exception = null;

                // Entities are matched with ==, so each entity must appear in the specification
                // only once or Single throws.
                var task = GetSingleFileTask(entity);
                if (task.State == TaskState.Failed)
                {
                    exception = task.GetFirstException();
                }

                fileResults.Add(new FileTransferEntityResult(entity, exception));
            }

            return new FileTransferResults(fileResults);
        }

        /// <summary>
        /// This task's own exception comes first; otherwise it is the first failed child, unwrapped
        /// from its shield when it is a file transfer.
        /// </summary>
        private ITask GetFirstFailedTask()
        {
            if (Exception != null)
            {
                return this;
            }

            var failedTask = Tasks.FirstOrDefault(s => s.State == TaskState.Failed);
            if (failedTask is Shield<SingleFileTransferTask> shielded)
            {
                return shielded.Shielded;
            }

            return failedTask;
        }

        private SingleFileTransferTask GetSingleFileTask(IFileTransferEntity entity)
        {
            return TasksOfType<Shield<SingleFileTransferTask>>().Single(s => s.Shielded.Entity == entity).Shielded;
        }

        /// <summary>
        /// A NoActiveSocket refusal closes the direct link and is reported as the node not being
        /// found, with the discovered addresses (none when an address was configured). Unshield is
        /// called whether or not the task failed.
        /// </summary>
        private void EvaluateEnterExtendedSession(Shield<DiagnosticSessionControlTask> shield)
        {
            var diagnosticSessionControlTask = shield.Shielded;
            if (diagnosticSessionControlTask.State == TaskState.Failed)
            {
                if (NodeProgrammingTask.FindDoipNegativeConfirmException(diagnosticSessionControlTask.Exception)?.Result ==
                    DoIp_Result.NoSocket)
                {
                    CleanUp();

                    var ids = doipEntityResult?.Select(r => r.LogicalAddress) ?? new List<ushort>();

                    var exception =
                        Log.Both.Error(new NodeNotFoundOnDoipException(node.Id.PhysicalAddress, ids,
                            diagnosticSessionControlTask.Exception));
                    Set(exception);
                }
            }

            shield.Unshield();
        }

        /// <summary>
        /// On the direct link a plain session task is used inside a shield and is then checked by
        /// EvaluateEnterExtendedSession. Otherwise a coordinated task is used together with
        /// reserver.
        /// </summary>
        private void AddGotoExtendedSessionTask()
        {
            if (IsUsingDoip)
            {
                var sessionTask = new DiagnosticSessionControlTask(provider, Ta, TAType.Physical, false, SessionType.ExtendedDiagnosticSession, Priority);
                var sessionShield = new Shield<DiagnosticSessionControlTask>(sessionTask);
                Add(sessionShield);

                var cliff = new Cliff<Shield<DiagnosticSessionControlTask>>(sessionShield, EvaluateEnterExtendedSession);
                Add(cliff);
            }
            else
            {
                var diagnosticSessionControlTask = new CoordinatedSessionControlTask(provider, Ta, TAType.Physical, false, SessionType.ExtendedDiagnosticSession, Priority, reserver, true);
                Add(diagnosticSessionControlTask);
            }
        }

        private void AddGotoDefaultSessionTask()
        {
            if (IsUsingDoip)
            {
                Add(new DiagnosticSessionControlTask(provider, Ta, TAType.Physical, false, SessionType.DefaultSession, Priority));
            }
            else
            {
                Add(new CoordinatedSessionControlTask(provider, Ta, TAType.Physical, false, SessionType.DefaultSession, Priority,
                    reserver, true));

            }
        }

        private ushort Ta => node.Id.PhysicalAddress;

        /// <summary>
        /// Progress is in ten-thousandths, multiplying before dividing to keep precision: 1,500 of
        /// 6,000 bytes gives 10000 * 1500 / 6000 = 2500.
        /// </summary>
        public override Progress GetProgress()
        {
            ulong transfered = 0;

            foreach (var task in TransferTasks)
            {
                transfered += task.Transfered;
            }

            if (BytesToTransfer == 0)
            {
                return new Progress(IsDone() ? 10000 : 0, true, null);
            }

            return new Progress((int)(10000 * transfered / BytesToTransfer), true, null);
        }

        private IEnumerable<SingleFileTransferTask> TransferTasks => Tasks.OfType<Shield<SingleFileTransferTask>>().Select(s => s.Shielded);

        private void CleanUp()
        {
            CloseDoip();
        }

        public override void Dispose()
        {
            CloseDoip();
            base.Dispose();
        }

        /// <summary>
        /// Nulling the field makes repeated calls harmless. It is reached from the final step, from
        /// the NoActiveSocket path and from Dispose.
        /// </summary>
        private void CloseDoip()
        {
            if (provider.DoipConnection != null)
            {
                provider.DoipConnection.Close();
                provider.DoipConnection = null;
            }
        }
    }
}
