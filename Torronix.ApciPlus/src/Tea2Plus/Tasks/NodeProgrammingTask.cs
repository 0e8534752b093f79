/*
 * Drives the reprogramming of one control unit as a single list of child tasks that the
 * constructor lays out in order: programming session entry, an optional switch to a direct ISO
 * 13400 link, security access, the secondary boot loader download, erase, module downloads, boot
 * loader approval and the dependency check. Every step talks through one shared
 * SwdlAppLayerProvider, so assigning its application layer partway through moves all later steps
 * onto the new link. Handlers on task start events record the current step and byte count.
 * PopProgressItems and GetBasisPoints turn that record into progress that never goes down.
 * GetResult gathers each step's statistics once the sequence has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.DoIP;
using Torronix.ApciPlus.DoIP.Entities;
using Torronix.ApciPlus.DoIP.Iso13400;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using static Torronix.ApciPlus.Logging.LogOffice;
using Torronix.ApciPlus.Tea2Plus.Commands.DoipEntityRequest;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using static Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload.Tea2PlusSoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Sessions;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class NodeProgrammingTask : SequentialTaskSet
    {
        /// <summary>
        /// The signer handed to PblApprovalTask takes bytes and returns the signed bytes.
        /// AddPblApproval builds one that forwards to the caller's
        /// GetKeyForPrimaryBootloaderApproval together with the boot loader part number.
        /// </summary>
        public delegate byte[] SignPblSeed(byte[] key);

        private static readonly DoubleLog Log = new DoubleLog(typeof(NodeProgrammingTask));

        /// <summary>
        /// Gives every child task one indirection to the diagnostic link and its tester address.
        /// Assigning ApplicationLayer once switches every task built with this provider, including
        /// tasks created in the constructor before the direct link existed.
        /// </summary>
        internal class SwdlAppLayerProvider : IApplicationLayerProvider
        {
            private IDiagnosticServices applicationLayer;

            public SwdlAppLayerProvider(IDiagnosticServices applicationLayer, ushort sa)
            {
                this.applicationLayer = applicationLayer;
                this.TesterAddress = sa;
            }

            public IDiagnosticServices ApplicationLayer
            {
                get => this.applicationLayer;

                // The setter also looks up the connection behind the new layer and reads its
                // tester address, so the address always matches the link. The constructor instead
                // takes the address the caller passed in.
                set
                {
                    this.applicationLayer = value;
                    IConnection conn = CommunicationBroker.Instance.GetConnection(this.applicationLayer);
                    this.TesterAddress = ConnectionToAddress<TesterAddress>.Instance.Get(conn);
                }
            }

            public ushort TesterAddress { get; private set; }
        }

        /// <summary>
        /// Modules with this compression method get no erase step in AddEraseMemory.
        /// </summary>
        private const byte CompressionMethodDeltaProgramming = 13;

        private SignPblSeed signPblSeed;
        /// <summary>
        /// Stays null unless an entity request ran. EvaluateEnterProgrammingSession then reports an
        /// empty address list.
        /// </summary>
        private DoipEntityResult doipEntityResult;
        /// <summary>
        /// Kept apart so GetResult can report the boot loader download separately from the module
        /// downloads.
        /// </summary>
        private ModuleDownloadTask secondaryBootloaderTask;
        private Tea2PlusNode node;
        private IProgrammingPackage package;
        /// <summary>
        /// Filled lazily by OrderSoftwares through the Softwares property.
        /// </summary>
        private List<ISoftware> orderedSoftwares;

        /// <summary>
        /// Step and byte count of the step now running. A new object replaces it on every step
        /// change, which lets PopProgressItems tell it apart from reportedDetails.
        /// </summary>
        private SoftwareDownloadDetails newDetails;
        /// <summary>
        /// Ensures that only the first ModuleDownloadTask is labelled as the secondary boot loader
        /// transfer.
        /// </summary>
        private bool isSecondaryBootloaderStarted;
        private SoftwareDownloadDetails reportedDetails;
        private readonly ISequenceControl sequenceControl;
        private readonly Tea2PlusSoftwareDownload.Programming programming;
        /// <summary>
        /// Slot just after the last programming session evaluation Cliff, where AddAwakeDetectTask
        /// inserts at runtime. It stays -1 until AddEnterProgrammingSession runs.
        /// </summary>
        private int indexFollowingProgrammingSession = -1;
        private BaudrateIdentifier targetBusSpeed;
        private readonly ProgrammingManager programmingManager;
        private readonly bool eraseMemoryOnly;
        private readonly Tea2PlusSoftwareDownload.PreProgramming preProgramming;
        /// <summary>
        /// Starts at -1 so the first PopProgressItems call always reports. Later calls never report
        /// a lower value than this.
        /// </summary>
        private int reportedPercentage = -1;
        private DateTime authorizationStartTime;
        private DateTime dependencyCheckStartTime;
        private CheckProgrammingDependenciesTask checkProgrammingDependenciesTask;
        private PblApprovalTask pblApprovalTask;
        /// <summary>
        /// MinValue means no erase has started yet, and MemoryEraseDoneMs tests for it.
        /// </summary>
        private DateTime memoryEraseStartTime = DateTime.MinValue;
        private DateTime pblApprovalStartTime;
        private Stopwatch stopwatch;
        private SwdlAppLayerProvider provider;
        private IDiagnosticServices doipAppLayer;
        /// <summary>
        /// The layer the task was created with. GetParentConnection resolves it, so the application
        /// log and the entity request stay tied to the original link even after the switch.
        /// </summary>
        private IDiagnosticServices originalAppLayer;

        /// <summary>
        /// Builds the whole step list up front, and no communication happens here. The Done
        /// properties assume that authorization, erase, downloads, approval and the dependency
        /// check follow one another in the order added below. With eraseMemoryOnly set, the module
        /// downloads are left out and AddCheckProgrammingDependencies adds nothing, but the erase
        /// steps remain.
        /// </summary>
        internal NodeProgrammingTask(
            IDiagnosticServices appLayer,
            ushort sa,
            ISecurityData security,
            Tea2PlusNode node,
            IProgrammingPackage package,
            BaudrateIdentifier targetBusSpeed,
            ISequenceControl sequenceControl,
            Fingerprint writeFingerprint,
            int priority,
            bool eraseMemoryOnly,
            Tea2PlusSoftwareDownload.PreProgramming preProgramming,
            Tea2PlusSoftwareDownload.Programming programming,
            GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval,
            ProgrammingManager programmingManager)
            : base(priority)
        {
            this.originalAppLayer = appLayer;
            // Subscribed before any child is added, so the start of every step reaches
            // NewTaskHandler.
            this.NewTaskEvent += this.NewTaskHandler;
            this.node = node;
            this.package = package;
            this.targetBusSpeed = targetBusSpeed;
            this.sequenceControl = sequenceControl;
            this.preProgramming = preProgramming;
            this.programming = programming;
            this.programmingManager = programmingManager;
            this.eraseMemoryOnly = eraseMemoryOnly;

            // The provider must exist before any Add call below, because every child task captures
            // it.
            this.InitiateApplicationLayerProvider(appLayer, sa);
            // Opens the measured span that the EndExecution Cliff closes.
            this.Add(new Cliff(this, this.StartExecution));

            // When this is requested, the programming session is first entered over the original
            // link and then dropped back to default. The DoIP link is then set up and the
            // programming session entered again over it. Otherwise the link is set up first and
            // the session entered once, with the awake detection check placed between them.
            if (this.GotoProgrammingSessionBeforeDoipSwitch())
            {
                this.AddEnterProgrammingSession();
                this.AddEnterDefaultSession();
                this.AddInitiation();
                this.AddEnterProgrammingSession();
            }
            else
            {
                this.AddInitiation();
                // Placed after AddInitiation, so the check sees the provider after
                // SwitchToDoipIfExists has run.
                this.AddEvaluateToUseAwakeDetection();
                this.AddEnterProgrammingSession();
            }

            this.AddSecurity(security, writeFingerprint);

            // The secondary boot loader comes before the erase steps. NewTaskHandler and
            // MemoryEraseDoneMs rely on this order.
            this.AddSecondaryBootloader();
            this.AddEraseMemory();

            if (!this.eraseMemoryOnly)
            {
                this.AddSoftwares();
            }

            this.AddPblApproval(getKeyForPrimaryBootloaderApproval);
            
            // The dependency check uses the package-wide timeout.
            this.AddCheckProgrammingDependencies(this.package.PackageProgrammingTimeouts.MaximumCheckProgrammingDependenciesMs);

            this.Add(new Cliff(this, this.EndExecution));
        }

        /// <summary>
        /// True only with a DoIP adapter and an AdvancedSequenceControl that asks for it. Any other
        /// sequence control gives false.
        /// </summary>
        private bool GotoProgrammingSessionBeforeDoipSwitch()
        {
            return this.programming?.DoipAdapter != null
                && this.sequenceControl is AdvancedSequenceControl acs
                && acs.GotoProgrammingSessionBeforeSwitchToDoip;
        }

        private void AddPblApproval(GetKeyForPrimaryBootloaderApproval getKeyForPrimaryBootloaderApproval)
        {
            // The approval step is added only when the package holds exactly one module and that
            // module is the primary boot loader.
            if (this.Softwares.Count == 1 && this.Softwares
                    .Single().ModuleType == ModuleType.PrimaryBootLoader)
            {
                // The part number comes from the node's identification of what is installed, not
                // from the package. If none is found, the literal "Invalid" is passed to the key
                // callback.
                IApplicationComponent mainSoftware = this.node.Identification.SoftwareComponents
                    .FirstOrDefault(sw => sw.ModuleType == ModuleType.PrimaryBootLoader);
                string pblPartNumber = mainSoftware?.PartNumber ?? "Invalid";
                this.signPblSeed = key => getKeyForPrimaryBootloaderApproval(pblPartNumber, key);
                this.pblApprovalTask = new PblApprovalTask(this.provider, this.node, this.signPblSeed, this.Priority);
                this.Add(this.pblApprovalTask);
            }
        }

        private void InitiateApplicationLayerProvider(IDiagnosticServices appLayer, ushort sa)
        {
            this.provider = new SwdlAppLayerProvider(appLayer, sa);
        }

        /// <summary>
        /// Chooses how the direct link is obtained. A ready Connection gives the layer at once.
        /// With only a DoIP adapter, either an entity request finds the node's IP or the sequence
        /// control's fixed IP is used, and WaitForTcpTask holds the sequence until
        /// CreateTcpConnection hands it the connection. With no programming object nothing is
        /// added, not even the switch Cliff.
        /// </summary>
        private void AddInitiation()
        {
            if (this.programming == null)
            {
                return;
            }
            if (this.programming.Connection != null)
            {
                this.doipAppLayer = this.programming.GetAppLayer();
            }
            else if (this.programming.DoipAdapter != null)
            {
                if (this.sequenceControl.TcpIpForDoipProgrammingStep == null)
                {
                    // The request goes out over the DoIP adapter with the parent connection. The
                    // Bridge added after it passes this task and the wait task to EvaluateDoIP.
                    DoipEntityRequestTask doipEntityRequestTask = new DoipEntityRequestTask(
                        this.programming.DoipAdapter,
                        default,
                        new DoipEntityRequestProperties(EntityRequestProperty.None),
                        1000,
                        this.Priority,
                        default,
                        this.GetParentConnection());
                    this.Add(doipEntityRequestTask);
                    WaitForTcpTask waitTask = new WaitForTcpTask(this.Priority);
                    this.Add(new Bridge<DoipEntityRequestTask, WaitForTcpTask>(doipEntityRequestTask, waitTask, this.EvaluateDoIP));
                    this.Add(waitTask);
                }
                else
                {
                    WaitForTcpTask waitTask = new WaitForTcpTask(this.Priority);
                    // The Cliff hands waitTask to CreateTcpConnection, so the connection to the
                    // fixed address is opened and given to it.
                    this.Add(new Cliff<WaitForTcpTask>(waitTask, this.CreateTcpConnection));
                    this.Add(waitTask);
                }
            }
            // Added after the connection steps above, so doipAppLayer is set by then whenever a
            // link was opened.
            this.Add(new Cliff(this, this.SwitchToDoipIfExists));
        }

        private void CreateTcpConnection(WaitForTcpTask waitTask)
        {
            this.CreateTcpConnection(waitTask, this.sequenceControl.TcpIpForDoipProgrammingStep);
        }

        /// <summary>
        /// Leaves the original link in place when no direct layer was obtained. Otherwise the
        /// provider setter also re-reads the tester address from the new connection.
        /// </summary>
        private void SwitchToDoipIfExists()
        {
            if (this.doipAppLayer != null)
            {
                this.provider.ApplicationLayer = this.doipAppLayer;
            }
        }

        /// <summary>
        /// Prefers the entity whose logical address equals the node's physical address. Failing
        /// that, it takes the one entity if exactly one answered. SingleOrDefault throws if several
        /// entities share the node's address, or if none match and several answered. For example,
        /// answers from 0x10 and 0x20 for node 0x20 pick 0x20, while a lone answer from 0x10 for
        /// node 0x20 still picks 0x10.
        /// </summary>
        private void EvaluateDoIP(DoipEntityRequestTask doipEntityRequestTask, WaitForTcpTask waitTask)
        {
            this.doipEntityResult = doipEntityRequestTask.GetResult();
            IDoipEntity doipEntity = this.doipEntityResult
                .SingleOrDefault(r => r.LogicalAddress == this.node.Id.PhysicalAddress)
                ?? this.doipEntityResult.SingleOrDefault();

            // When no entity qualifies, a failure listing the addresses that did answer is passed
            // to Set, and no connection is opened.
            if (doipEntity == null)
            {
                this.Set(Log.Both.Error(new NodeNotFoundOnDoipException(
                    this.node.Id.PhysicalAddress, this.doipEntityResult.Select(r => r.LogicalAddress))));
                return;
            }
            this.CreateTcpConnection(waitTask, doipEntity.Ip);
        }

        /// <summary>
        /// Opens the direct link to ipAddress, starts the application log linked to the parent
        /// connection and reserves the new connection's session coordinator for this task. The
        /// connection is stored as programming.TemporaryConnection, which DisconnectTemporary in
        /// EvaluateEnterProgrammingSession acts on.
        /// </summary>
        private void CreateTcpConnection(WaitForTcpTask waitTask, System.Net.IPAddress ipAddress)
        {
            IDoipAdapter adapter = this.programming.DoipAdapter;
            //Get the default settings
            IAdapterSettings adapterSettings = (adapter.GetDefaultAdapterSettings(Iso13400NetworkLayer.Protocol)).Clone() as IAdapterSettings;
            DoipDirectCommunicationSetting communicationSetting = new DoipDirectCommunicationSetting(ipAddress);

            ConnectionSettings conSettings = new ConnectionSettings(adapterSettings, communicationSetting);
            IConnection conn = adapter.Connect(conSettings);
            LogOffice.ApplicationLog.Start(this.GetParentConnection(), conn);
            SessionManager.Instance.SessionCoordinators[conn].Reserve(this);
            ICommunicationBroker cb = CommunicationBroker.Instance;
            this.doipAppLayer = cb.GetIso14229Internal(conn);
            this.programming.TemporaryConnection = (Connection)conn;
            // Hands the new connection to the wait task that is holding the sequence.
            waitTask.SetConnection((Connection)conn);
        }

        private Connection GetParentConnection()
        {
            return (Connection)CommunicationBroker.Instance.GetConnection(this.originalAppLayer);
        }

        private void AddPhysicalPreProgramming(IDiagnosticServices appLayer, ushort sa)
        {
            AI ai = new AI(sa, this.node.Id.PhysicalAddress, TAType.Physical);
            PreProgrammingStepTask preProgrammingTask = new PreProgrammingStepTask(
                appLayer,
                ai,
                this.sequenceControl,
                this.preProgramming,
                this.Priority,
                true);
            this.Add(preProgrammingTask);
        }

        private void AddSoftResetTask(IDiagnosticServices appLayer, byte sa)
        {
            EcuResetTask task = new EcuResetTask(appLayer, sa, this.node.Id.PhysicalAddress, TAType.Physical,
                false, 0x03, this.Priority);
            this.Add(task);
        }

        /// <summary>
        /// The time the whole node programming took (set when the last step has run).
        /// </summary>
        internal long MeasuredTicks { get; private set; }

        private void StartExecution()
        {
            this.stopwatch = new Stopwatch();
        }

        private void EndExecution()
        {
            // GetResult reports this value as the node's measured time.
            this.MeasuredTicks = this.stopwatch.Ticks;
        }

        /// <summary>
        /// Runs when each child starts, under Lock, which it shares with PopProgressItems. Each
        /// step change creates a new details object with the new step and carries the byte total
        /// over, so the count never resets between steps. Tasks of other types leave the current
        /// step unchanged.
        /// </summary>
        private void NewTaskHandler(ITask task)
        {
            lock (this.Lock)
            {
                if (task is SecurityTask)
                {
                    this.authorizationStartTime = DateTime.Now;
                    this.newDetails = new SoftwareDownloadDetails(
                        ProgrammingTask.Authorization,
                        this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                }
                else if (task is ModuleDownloadTask)
                {
                    // The first ModuleDownloadTask is labelled as the secondary boot loader
                    // transfer when its download was added, because AddSecondaryBootloader adds it
                    // ahead of all module downloads. Every later download counts as software
                    // transfer.
                    if (this.secondaryBootloaderTask != null && !this.isSecondaryBootloaderStarted)
                    {
                        this.isSecondaryBootloaderStarted = true;
                        this.newDetails = new SoftwareDownloadDetails(
                            ProgrammingTask.SecondaryBootLoaderTransfer,
                            this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                    }
                    else
                    {
                        this.newDetails = new SoftwareDownloadDetails(
                            ProgrammingTask.SoftwareTransfer,
                            this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                    }
                }
                else if (task is EraseMemoryTask)
                {
                    this.memoryEraseStartTime = DateTime.Now;
                    this.newDetails = new SoftwareDownloadDetails(
                        ProgrammingTask.MemoryErase,
                        this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                }
                else if (task is CheckProgrammingDependenciesTask)
                {
                    this.dependencyCheckStartTime = DateTime.Now;
                    this.newDetails = new SoftwareDownloadDetails(
                        ProgrammingTask.CheckProgrammingDependencies,
                        this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                }
                 
                if (task is PblApprovalTask)
                {
                    this.pblApprovalStartTime = DateTime.Now;
                    this.newDetails = new SoftwareDownloadDetails(
                        ProgrammingTask.PblAutenticationStep,
                        this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                }
            }
        }

        /// <summary>
        /// Attached to each ModuleDownloadTask. When its CheckDownloadOfModuleTask starts, the step
        /// becomes memory block validation until the next download or another step begins.
        /// </summary>
        private void NewBlockTaskHandler(ITask task)
        {
            if (task is CheckDownloadOfModuleTask)
            {
                lock (this.Lock)
                {
                    this.newDetails = new SoftwareDownloadDetails(
                        ProgrammingTask.MemoryBlockValidation,
                        this.newDetails == null ? 0 : this.newDetails.TotalBytesDownloaded);
                }
            }
        }

        private void AddEnterDefaultSession()
        {
            // Uses the same provider. It is reached only on the path that enters the programming
            // session first over the original link.
            DiagnosticSessionControlTask task = new DiagnosticSessionControlTask(
                this.provider,
                this.node.Id.PhysicalAddress,
                TAType.Physical,
                false,
                SessionType.DefaultSession,
                this.Priority);
            this.Add(task);
        }

        private void AddEnterProgrammingSession()
        {
            // The session task is wrapped in a Shield and followed by a Cliff that inspects its
            // outcome. The evaluation ends by unshielding.
            Shield<CoordinatedSessionControlTask> shield = new Shield<CoordinatedSessionControlTask>(
                new CoordinatedSessionControlTask(
                    this.provider, 
                    this.node.Id.PhysicalAddress,
                    TAType.Physical,
                    false,
                    SessionType.ProgrammingSession,
                    this.node.MaximumResetTimes,
                    this.Priority));
            this.Add(shield);
            Cliff<Shield<CoordinatedSessionControlTask>> cliff = new Cliff<Shield<CoordinatedSessionControlTask>>(
                shield, this.EvaluateEnterProgrammingSession);
            this.Add(cliff);
            // Each call overwrites the slot, so with two calls it points just after the second
            // evaluation Cliff.
            this.indexFollowingProgrammingSession = this.Tasks.IndexOf(cliff) + 1;
        }

        /// <summary>
        /// A failure whose exception chain holds a DoIP negative confirm with no response closes
        /// the temporary link. It then sets a NodeNotFoundOnDoipException listing the known entity
        /// addresses. A CommunicationTimeoutException whose timeout type is not None also registers
        /// the node as programmed, as does success. Other failures do not register it.
        /// </summary>
        private void EvaluateEnterProgrammingSession(Shield<CoordinatedSessionControlTask> shield)
        {
            CoordinatedSessionControlTask task = shield.Shielded;
            if (task.State == TaskState.Failed)
            {
                // Only do the disconnect of the node, 
                // if it was the enterSession that timed out.
                DoipNegativeConfirmException doipNegative = FindDoipNegativeConfirmException(task.Exception);
                if (doipNegative?.Result == DoIp_Result.DiagnosticMessageNoResponse)
                {
                    this.programming?.DisconnectTemporary();
                    IEnumerable<ushort> logicalAddresses = this.doipEntityResult?.Select(r => r.LogicalAddress)
                        ?? new List<ushort>();
                    Exception ex = Log.Both.Error(
                        new NodeNotFoundOnDoipException(this.node.Id.PhysicalAddress, logicalAddresses, task.Exception));
                    this.Set(ex);
                }

                if (task.Exception is CommunicationTimeoutException cte
                    && cte.TimeoutType != TimeoutType.None)
                {
                    this.programmingManager.AddProgrammedNode(this.node);    
                }
            }
            else if (task.State == TaskState.Completed)
            {
                // The node has now entered programmingsession and is considered as 
                // programmed in the programmingmanager.
                this.programmingManager.AddProgrammedNode(this.node);
            }
            shield.Unshield();
        }

        private void AddEvaluateToUseAwakeDetection()
        {
            this.Add(new Cliff(this, this.EvaluateToUseAwakeDetection));
        }

        /// <summary>
        /// Runs during execution after the possible link switch. It adds the awake detection only
        /// when the provider's current connection uses ISO 13400, and a null connection does not
        /// count.
        /// </summary>
        private void EvaluateToUseAwakeDetection()
        {
            IConnection conn = CommunicationBroker.Instance.GetConnection(this.provider.ApplicationLayer);
            if (conn?.Protocol == Iso13400NetworkLayer.Protocol)
            {
                this.AddAwakeDetectTask();
            }
        }

        private void AddAwakeDetectTask()
        {
            long timeout = SingleEcuAwakeDetectTask.GetEcuAwakeTimeout(this.package, this.node);
            SingleEcuAwakeDetectTask awakeTask = new SingleEcuAwakeDetectTask(
                    this.provider, 
                    this.node.Id.PhysicalAddress, 
                    this.Priority, 
                    timeout);
            // Inserted at the index the constructor recorded, which lies after this Cliff, so the
            // detection runs right after the programming session evaluation.
            this.Insert(this.indexFollowingProgrammingSession, awakeTask);
        }

        private void AddSecurity(ISecurityData security, Fingerprint writeFingerprint)
        {
            IEnumerable<DataIdentifier> dids = this.GetDids();
            SecurityTask task = Helper.CreateSecurityTask(this.provider, this.node.Id.PhysicalAddress, security, writeFingerprint, dids, this.Priority);
            this.Add(task);
        }

        /// <summary>
        /// Returns at most one software fingerprint and one data fingerprint identifier, in the
        /// order their first matching module appears in Softwares. For example, boot loader,
        /// application software and application data give ApplicationSoftwareFingerprint then
        /// ApplicationDataFingerprint. A package whose modules are all of other types gives an
        /// empty list.
        /// </summary>
        private IEnumerable<DataIdentifier> GetDids()
        {
            List<DataIdentifier> dataIdentifiers = new List<DataIdentifier>();
            bool dataAdded = false;
            bool swAdded = false;
            foreach (ISoftware software in this.Softwares)
            {
                if (!swAdded && IsApplicationSoftware(software))
                {
                    dataIdentifiers.Add(DataIdentifier.applicationSoftwareFingerprint);
                    swAdded = true;
                }
                else if (!dataAdded && IsApplicationData(software))
                {
                    dataIdentifiers.Add(DataIdentifier.applicationDataFingerprint);
                    dataAdded = true;
                }
            }
            return dataIdentifiers;
        }

        private static bool IsApplicationData(ISoftware software)
        {
            return software.ModuleType == ModuleType.ApplicationData ||
                   software.ModuleType == ModuleType.SystemHmiData;
        }

        private static bool IsApplicationSoftware(ISoftware software)
        {
            // The primary boot loader counts as application software here, so a boot loader
            // package asks for the software fingerprint.
            return software.ModuleType == ModuleType.ApplicationSoftware ||
                   software.ModuleType == ModuleType.SystemHmiSoftware ||
                   software.ModuleType == ModuleType.PrimaryBootLoader;
        }

        /// <summary>
        /// Adds one erase per module, even when eraseMemoryOnly is set, except for delta-programmed
        /// modules. The erase timeout is the module's maximum flash erase time evaluated for that
        /// module.
        /// </summary>
        private void AddEraseMemory()
        {
            foreach (ISoftware software in this.Softwares)
            {
                if (software.CompressionMethod != CompressionMethodDeltaProgramming)
                {
                    byte memoryIdentifier = software.MemoryIdentifier;
                    uint lowAddress = software.LowAddress;
                    uint highAddress = software.HighAddress;
                    // The range is inclusive: a low address of 0x00010000 and a high address of
                    // 0x0001FFFF give a size of 0x00010000.
                    uint memorySize = highAddress - lowAddress + 1;
                    uint EraseTimeoutMs = software.ComponentProgrammingTimeouts.MaximumFlashEraseMs.GetMaximum(software);

                    EraseMemoryTask task = new EraseMemoryTask(
                        this.provider, 
                        this.node.Id.PhysicalAddress, 
                        TAType.Physical, 
                        memoryIdentifier, 
                        lowAddress, 
                        memorySize, 
                        this.Priority,
                        EraseTimeoutMs);
                    this.Add(task);
                }
            }
        }

        private void AddSecondaryBootloader()
        {
            // Skipped when the package has no secondary boot loader or it has no content.
            if (this.package.SecondaryBootloader != null && this.package.SecondaryBootloader.TotalSize > 0)
            {
                byte memoryIdentifier = this.package.SecondaryBootloader.MemoryIdentifier;

                this.secondaryBootloaderTask = new ModuleDownloadTask(
                    this.provider,
                    this.node,
                    memoryIdentifier,
                    this.package.SecondaryBootloader,
                    this.package.SoftwareValidationTime,
                    this.targetBusSpeed,
                    this.Priority);
                this.Add(this.secondaryBootloaderTask);
                // Attached so that block validation inside the boot loader download also updates
                // the step.
                this.secondaryBootloaderTask.NewTaskEvent += this.NewBlockTaskHandler;
            }
        }

        /// <summary>
        /// Adds one download per module in Softwares order, so the boot loader and software modules
        /// go before data.
        /// </summary>
        private void AddSoftwares()
        {
            foreach (ISoftware software in this.Softwares)
            {
                byte memoryIdentifier = software.MemoryIdentifier;
    
                ModuleDownloadTask task = new ModuleDownloadTask(
                    this.provider,
                    this.node,
                    memoryIdentifier,
                    software,
                    this.package.SoftwareValidationTime,
                    this.targetBusSpeed,
                    this.Priority);
                this.Add(task);
                task.NewTaskEvent += this.NewBlockTaskHandler;
            }
        }

        private void AddCheckProgrammingDependencies(uint nrc78Timeout)
        {
            // When skipped, checkProgrammingDependenciesTask stays null and GetResult reports no
            // statistics for it.
            if (this.Softwares.Count == 0 || this.eraseMemoryOnly)
            {
                return;
            }
            ushort physicalAddress = this.node.Id.PhysicalAddress;
            this.checkProgrammingDependenciesTask = new CheckProgrammingDependenciesTask(
                this.provider, 
                physicalAddress, 
                TAType.Physical,
                this.Priority,
                nrc78Timeout);
            this.Add(this.checkProgrammingDependenciesTask);
        }

        public override Progress GetProgress()
        {
            // The value is in basis points, from 0 to 10000, where 10000 means complete.
            return new Progress(this.GetBasisPoints(), true);
        }

        /// <summary>
        /// Returns a progress item only when the step, the byte count or the percentage changed
        /// since the last report, and null otherwise. Nothing is reported before the first tracked
        /// step starts.
        /// </summary>
        public override object PopProgressItems()
        {
            lock (this.Lock)
            {
                if (this.newDetails != null)
                {
                    int progress = this.GetBasisPoints();
                    ulong transferedBytes = this.GetTransferedBytes();

                    // The byte count is refreshed from the live download totals only once
                    // something has been reported and the total has grown. The current step is
                    // kept.
                    if (this.reportedDetails != null && transferedBytes > this.reportedDetails.TotalBytesDownloaded)
                    {
                        this.newDetails = new SoftwareDownloadDetails(this.newDetails.Step, (uint)transferedBytes);
                    }

                    // A lower estimate is raised to the last reported value, so reported progress
                    // never goes down.
                    if (progress < this.reportedPercentage)
                    {
                        progress = this.reportedPercentage;
                    }
                    if (this.newDetails != this.reportedDetails || progress != this.reportedPercentage)
                    {
                        SoftwareDownloadNodeProgress result = new SoftwareDownloadNodeProgress(
                            this.node.Id,
                            progress,
                            this.newDetails);
                        this.reportedDetails = this.newDetails;
                        this.reportedPercentage = progress;
                        
                        return result;
                    }
                }
                return null;
            }
        }

        protected override string LocalToString(int nestingLevel)
        {
            return string.Format("{0}, Node={1:X2}", base.LocalToString(nestingLevel), this.node.Id.PhysicalAddress);
        }

        // Parameters used to estimate progress percentage
        private int GetBasisPoints()
        {
            // Weighs each step by its estimated milliseconds and returns done/total scaled to
            // 0..10000. Example: auth 500 + erase 2000 + approval 1000 + dependency 200 + modules
            // of 10000 and 6000 ms = 19700. After the erase with the first module half done, done
            // = 500 + 2000 + 5000 = 7500, and the result is 10000*7500/19700 = 3807.
            ulong totalMilliseconds = 0;
            ulong transferedMilliseconds = 0;

            totalMilliseconds += this.AuthenticationEstimateMs;
            totalMilliseconds += this.MemoryEraseEstimateMs;
            totalMilliseconds += this.PblApprovalEstimateMs;
            totalMilliseconds += this.DependencyCheckEstimateMs;

            transferedMilliseconds += this.AuthenticationDoneMs;
            transferedMilliseconds += this.MemoryEraseDoneMs;
            transferedMilliseconds += this.PblApprovalDoneMs;
            transferedMilliseconds += this.DependencyCheckDoneMs;

            foreach (ITask task in this.Tasks)
            {
                if (task is ModuleDownloadTask sequentialTask)
                {
                    // Locks each download task while its estimate and progress are read, so both
                    // values come from the same moment.
                    lock (sequentialTask.Lock)
                    {
                        uint estimatedTime = sequentialTask.OriginalEstimatedTimeMs;
                        totalMilliseconds += estimatedTime;
                        transferedMilliseconds += (ulong)(sequentialTask.GetBasisPoints() * estimatedTime) / 10000;
                    }
                }
            }
            // With nothing to estimate, the node counts as complete.
            if (totalMilliseconds == 0)
            {
                return 10000;
            }
            return (int)((10000 * transferedMilliseconds) / totalMilliseconds);
        }

        /// <summary>
        /// Sums the bytes sent by every download task, the secondary boot loader included, with
        /// each task locked while it is read.
        /// </summary>
        private ulong GetTransferedBytes()
        {
            ulong result = 0;
            foreach (ITask task in this.Tasks)
            {
                if (task is ModuleDownloadTask sequentialTask)
                {
                    lock (sequentialTask.Lock)
                    {
                        result += sequentialTask.Transfered;
                    }
                }
            }
            return result;
        }

        #region Estimate props
        private uint AuthenticationEstimateMs
        {
            get
            {
                return 500;
            }
        }
        /// <summary>
        /// Grows with the time elapsed since authorizationStartTime during authorization, capped at
        /// the estimate, and is the full estimate for every later step. For example, 320 ms in
        /// gives 320 and 800 ms in gives 500. Unknown steps throw.
        /// </summary>
        private uint AuthenticationDoneMs
        {
            get
            {
                if (this.newDetails == null)
                {
                    return 0;
                }
                switch (this.newDetails.Step)
                {
                    case ProgrammingTask.Undefined:
                        return 0;
                    case ProgrammingTask.Authorization:
                        double msUsed = (DateTime.Now - this.authorizationStartTime).TotalMilliseconds;
                        if (msUsed >= this.AuthenticationEstimateMs)
                        {
                            return this.AuthenticationEstimateMs;
                        }
                        return (uint)msUsed;
                    case ProgrammingTask.SecondaryBootLoaderTransfer:
                    case ProgrammingTask.MemoryErase:
                    case ProgrammingTask.SoftwareTransfer:
                    case ProgrammingTask.MemoryBlockValidation:
                    case ProgrammingTask.CheckProgrammingDependencies:
                    case ProgrammingTask.PblAutenticationStep:
                        return this.AuthenticationEstimateMs;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Allows one millisecond per 128 bytes of total software size, so 256,000 bytes estimate
        /// 2000 ms.
        /// </summary>
        private uint MemoryEraseEstimateMs
        {
            get
            {
                return (uint)this.package.TotalSoftwareSize/128;
            }
        }

        /// <summary>
        /// Zero before the erase, time-based and capped during it, and full afterwards. Block
        /// validation also happens inside the secondary boot loader download, before any erase has
        /// begun. The MinValue start time tells those two cases apart, giving zero there and the
        /// full estimate during module validation.
        /// </summary>
        private uint MemoryEraseDoneMs
        {
            get
            {
                if (this.newDetails == null)
                {
                    return 0;
                }
                switch (this.newDetails.Step)
                {
                    case ProgrammingTask.Undefined:
                    case ProgrammingTask.Authorization:
                    case ProgrammingTask.SecondaryBootLoaderTransfer:
                        return 0;
                    case ProgrammingTask.MemoryBlockValidation:
                        if (this.memoryEraseStartTime == DateTime.MinValue)
                        {
                            return 0;
                        }
                        return this.MemoryEraseEstimateMs;
                    case ProgrammingTask.MemoryErase:
                        double msUsed = (DateTime.Now - this.memoryEraseStartTime).TotalMilliseconds;
                        if (msUsed >= this.MemoryEraseEstimateMs)
                        {
                            return this.MemoryEraseEstimateMs;
                        }
                        return (uint)msUsed;
                    case ProgrammingTask.SoftwareTransfer:
                    case ProgrammingTask.CheckProgrammingDependencies:
                    case ProgrammingTask.PblAutenticationStep:
                        return this.MemoryEraseEstimateMs;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Allows 100 ms per module, so three modules give 300 ms.
        /// </summary>
        private uint DependencyCheckEstimateMs
        {
            get
            {
                return (uint)(this.Softwares.Count * 100);
            }
        }

        /// <summary>
        /// Nonzero only during the dependency check, the last step. It is the full estimate once
        /// that task has completed, and otherwise the elapsed time capped at the estimate.
        /// </summary>
        private uint DependencyCheckDoneMs
        {
            get
            {
                if (this.newDetails == null)
                {
                    return 0;
                }
                switch (this.newDetails.Step)
                {
                    case ProgrammingTask.Undefined:
                    case ProgrammingTask.Authorization:
                    case ProgrammingTask.SecondaryBootLoaderTransfer:
                    case ProgrammingTask.MemoryErase:
                    case ProgrammingTask.SoftwareTransfer:
                    case ProgrammingTask.MemoryBlockValidation:
                    case ProgrammingTask.PblAutenticationStep:
                        return 0;
                    case ProgrammingTask.CheckProgrammingDependencies:
                        if (this.checkProgrammingDependenciesTask.State == TaskState.Completed)
                        {
                            return this.DependencyCheckEstimateMs;
                        }

                        double msUsed = (DateTime.Now - this.dependencyCheckStartTime).TotalMilliseconds;
                        if (msUsed >= this.DependencyCheckEstimateMs)
                        {
                            return this.DependencyCheckEstimateMs;
                        }
                        return (uint)msUsed;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// A fixed 1000 ms share, counted in the total even when no approval task was added.
        /// </summary>
        private uint PblApprovalEstimateMs
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// Zero before approval, time-based and capped during it, and full once the task completes
        /// or the dependency check starts. Without an approval task, the share jumps from zero to
        /// full when the dependency check begins.
        /// </summary>
        private uint PblApprovalDoneMs
        {
            get
            {
                if (this.newDetails == null)
                {
                    return 0;
                }
                switch (this.newDetails.Step)
                {
                    case ProgrammingTask.Undefined:
                    case ProgrammingTask.Authorization:
                    case ProgrammingTask.SecondaryBootLoaderTransfer:
                    case ProgrammingTask.MemoryErase:
                    case ProgrammingTask.SoftwareTransfer:
                    case ProgrammingTask.MemoryBlockValidation:
                        return 0;
                    case ProgrammingTask.PblAutenticationStep:
                        if (this.pblApprovalTask.State == TaskState.Completed)
                        {
                            return this.PblApprovalEstimateMs;
                        }

                        double msUsed = (DateTime.Now - this.pblApprovalStartTime).TotalMilliseconds;
                        if (msUsed >= this.PblApprovalEstimateMs)
                        {
                            return this.PblApprovalEstimateMs;
                        }

                        return (uint)msUsed;
                    case ProgrammingTask.CheckProgrammingDependencies:
                        return this.PblApprovalEstimateMs;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        /// <summary>
        /// Collects statistics from each step that was built and leaves out steps with none. The
        /// secondary boot loader download is reported on its own and excluded from the module list.
        /// The result carries this task's own exception, or else the one GetFirstException returns.
        /// </summary>
        internal SoftwareDownloadNodeResult GetResult()
        {
            SecurityStatistics securityStatistics = null;
            SecurityTask securityTask = this.SingleOrDefaultOfType<SecurityTask>();
            if (securityTask != null)
            {
                securityStatistics = securityTask.Statistics;
            }

            ModuleDownloadStatistics secondaryBootStatistics = null;
            if (this.secondaryBootloaderTask != null)
            {
                secondaryBootStatistics = this.secondaryBootloaderTask.Statistics;
            }

            List<MemoryEraseStatistics> memoryEraseStatistics = new List<MemoryEraseStatistics>();
            foreach (EraseMemoryTask task in this.TasksOfType<EraseMemoryTask>())
            {
                if (task.Statistics != null)
                {
                    memoryEraseStatistics.Add(task.Statistics);
                }
            }

            List<ModuleDownloadStatistics> moduleDownloadStatistics = new List<ModuleDownloadStatistics>();
            foreach (ModuleDownloadTask task in this.TasksOfType<ModuleDownloadTask>())
            {
                if (task != this.secondaryBootloaderTask && task.Statistics != null)
                {
                    moduleDownloadStatistics.Add(task.Statistics);
                }
            }

            PblApprovalStatistics pblApprovalStatistics = null;
            if (this.pblApprovalTask != null)
            {
                pblApprovalStatistics = this.pblApprovalTask.Statistics;
            }

            CheckProgrammingDependenciesStatistics checkStatistics = null;
            if (this.checkProgrammingDependenciesTask != null)
            {
                checkStatistics = this.checkProgrammingDependenciesTask.Statistics;
            }

            return new SoftwareDownloadNodeResult(
                this.node.Id,
                this.Exception ?? this.GetFirstException())
            {
                Statistics = new ProgrammingStepNodeStatistics(
                    this.MeasuredTicks,
                    securityStatistics,
                    secondaryBootStatistics,
                    memoryEraseStatistics.AsReadOnly(),
                    moduleDownloadStatistics.AsReadOnly(),
                    pblApprovalStatistics,
                    checkStatistics)
            };
        }
        /// <summary>
        /// Walks the InnerException chain from the outermost exception inward and returns the first
        /// DoipNegativeConfirmException, or null when the chain holds none.
        /// </summary>
        internal static DoipNegativeConfirmException FindDoipNegativeConfirmException(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }
            if (exception is DoipNegativeConfirmException doipNegativeConfirmException)
            {
                return doipNegativeConfirmException;
            }
            return FindDoipNegativeConfirmException(exception.InnerException);
        }

        /// <summary>
        /// Orders the modules as primary boot loader, application software, system HMI software,
        /// application data, and then every other type. Where keeps package order within each
        /// group. A bootloader package gives its single module, and any other package gives an
        /// empty list.
        /// </summary>
        private void OrderSoftwares()
        {
            this.orderedSoftwares = new List<ISoftware>();
            if (this.package is ISoftwarePackage packageWithSoftwares)
            {
                this.orderedSoftwares.AddRange(packageWithSoftwares.Softwares
                    .Where(s => s.ModuleType == ModuleType.PrimaryBootLoader));
                this.orderedSoftwares.AddRange(packageWithSoftwares.Softwares
                    .Where(s => s.ModuleType == ModuleType.ApplicationSoftware));
                this.orderedSoftwares.AddRange(packageWithSoftwares.Softwares
                    .Where(s => s.ModuleType == ModuleType.SystemHmiSoftware));
                this.orderedSoftwares.AddRange(packageWithSoftwares.Softwares
                    .Where(s => s.ModuleType == ModuleType.ApplicationData));
                this.orderedSoftwares.AddRange(packageWithSoftwares.Softwares
                    .Where(s => s.ModuleType != ModuleType.ApplicationSoftware &&
                                s.ModuleType != ModuleType.SystemHmiSoftware &&
                                s.ModuleType != ModuleType.ApplicationData &&
                                s.ModuleType != ModuleType.PrimaryBootLoader));
            }
            else if (this.package is IBootloader bootloaderPackage)
            {
                this.orderedSoftwares.Add(bootloaderPackage.Software);
            }
        }

        private List<ISoftware> Softwares
        {
            get
            {
                // Built on first use and cached. The package field is set in the constructor
                // before any Add method reads this.
                if (this.orderedSoftwares == null)
                {
                    this.OrderSoftwares();
                }
                return this.orderedSoftwares;
            }
        }

        /// <summary>
        /// Totals the same estimates that GetBasisPoints divides by, including the approval share
        /// when no approval task exists. The result is cast down to uint.
        /// </summary>
        public uint EstimateTimeMs()
        {
            ulong totalMilliseconds = 0;
            totalMilliseconds += this.AuthenticationEstimateMs;
            totalMilliseconds += this.MemoryEraseEstimateMs;
            totalMilliseconds += this.PblApprovalEstimateMs;
            totalMilliseconds += this.DependencyCheckEstimateMs;

            // Includes the secondary boot loader download, because it is also a
            // ModuleDownloadTask.
            foreach (ModuleDownloadTask task in this.TasksOfType<ModuleDownloadTask>())
            {
                if (task != null)
                {
                    lock (task.Lock)
                    {
                        totalMilliseconds += task.OriginalEstimatedTimeMs;
                    }
                }
            }
            return (uint)totalMilliseconds;
        }
    }
}
