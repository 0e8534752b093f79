/*
 * The ISO 14229 application layer of one ISO 15765 network layer. All services share the
 * network layer's coordinator, which hands out the request handlers and holds the timing and the
 * session and flow control settings that this object reads and sets. Generic services are made on
 * demand, one per service identifier.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class DiagnosticServices : IDiagnosticServices
    {
        /// <summary>
        /// Each service created below gets this same coordinator, so the timing, session and flow
        /// control settings exposed further down apply to all of them alike.
        /// </summary>
        private readonly TorronixCoordinator coordinator;
        /// <summary>
        /// Generic services are keyed only by their request service identifier. The dictionary also
        /// serves as the lock object for CreateGenericService.
        /// </summary>
        private readonly Dictionary<byte, GenericService> genericServices = new Dictionary<byte, GenericService>();

        private readonly DiagnosticSessionControl diagnosticSessionControl;
        private readonly ECUReset ecuReset;
        private readonly ReadDataByIdentifier readDataByIdentifier;
        private readonly RequestDownload requestDownload;
        private readonly RequestFileTransfer requestFileTransfer;
        private readonly TransferData transferData;
        private readonly RequestTransferExit requestTransferExit;
        private readonly ReadDTCInformation readDTCInformation;
        private readonly ClearDiagnosticInformation clearDiagnosticInformation;
        private readonly DynamicallyDefineDataIdentifier dynamicallyDefineDataIdentifier;
        private readonly InputOutputControlByIdentifier inputOutputControlByIdentifier;
        private readonly LinkControl linkControl;
        private readonly SecurityAccess securityAccess;
        private readonly RoutineControl routineControl;
        private readonly ReadMemoryByAddress readMemoryByAddress;
        private readonly WriteMemoryByAddress writeMemoryByAddress;
        private readonly WriteDataByIdentifier writeDataByIdentifier;
        private readonly TesterPresent testerPresent;
        private readonly ControlDTCSetting controlDTCSetting;
        private readonly CommunicationControl communicationControl;
        private readonly ReadDataByPeriodicIdentifier readDataByPeriodicIdentifier;

        /// <summary>
        /// The data link is where periodic (UUDT) data arrive; it may be null.
        /// </summary>
        public DiagnosticServices(ICommunicationServices networkLayer, ILogicalLinkControlServices datalinkLayer)
        {
            // The coordinator has to be obtained first, because every service constructor below
            // takes it. It is given this object as well as the network layer.
            this.coordinator = TorronixCoordinator.GetInstace(networkLayer, this);
            this.diagnosticSessionControl = new DiagnosticSessionControl(this.coordinator);
            this.ecuReset = new ECUReset(this.coordinator);
            this.readDataByIdentifier = new ReadDataByIdentifier(this.coordinator);
            this.requestDownload = new RequestDownload(this.coordinator);
            this.requestFileTransfer = new RequestFileTransfer(this.coordinator);
            this.transferData = new TransferData(this.coordinator);
            this.requestTransferExit = new RequestTransferExit(this.coordinator);
            this.readDTCInformation = new ReadDTCInformation(this.coordinator);
            this.clearDiagnosticInformation = new ClearDiagnosticInformation(this.coordinator);
            this.dynamicallyDefineDataIdentifier = new DynamicallyDefineDataIdentifier(this.coordinator);
            this.inputOutputControlByIdentifier = new InputOutputControlByIdentifier(this.coordinator);
            this.linkControl = new LinkControl(this.coordinator);
            this.securityAccess = new SecurityAccess(this.coordinator);
            this.routineControl = new RoutineControl(this.coordinator);
            this.readMemoryByAddress = new ReadMemoryByAddress(this.coordinator);
            this.writeMemoryByAddress = new WriteMemoryByAddress(this.coordinator);
            this.writeDataByIdentifier = new WriteDataByIdentifier(this.coordinator);
            this.testerPresent = new TesterPresent(this.coordinator);
            this.controlDTCSetting = new ControlDTCSetting(this.coordinator);
            this.communicationControl = new CommunicationControl(this.coordinator);
            this.readDataByPeriodicIdentifier = new ReadDataByPeriodicIdentifier(this.coordinator);
            // Only the periodic identifier service gets the data link layer, and a null value is
            // passed on as it is. Dispose clears this link again.
            this.readDataByPeriodicIdentifier.Iso11898DatalinkLayerServices = datalinkLayer;
        }

        /// <summary>
        /// Each property returns the instance made once in the constructor, so repeated reads give
        /// the same object for the life of this DiagnosticServices.
        /// </summary>
        public IDiagnosticSessionControl DiagnosticSessionControl => this.diagnosticSessionControl;

        public IEcuReset EcuReset => this.ecuReset;

        public IReadDataByIdentifier ReadDataByIdentifier => this.readDataByIdentifier;

        public IRequestDownload RequestDownload => this.requestDownload;

        public IRequestFileTransfer RequestFileTransfer => this.requestFileTransfer;

        public ITransferData TransferData => this.transferData;

        public IRequestTransferExit RequestTransferExit => this.requestTransferExit;

        public IReadDTCInformation ReadDTCInformation => this.readDTCInformation;

        public IClearDiagnosticInformation ClearDiagnosticInformation => this.clearDiagnosticInformation;

        public IDynamicallyDefineDataIdentifier DynamicallyDefineDataIdentifier => this.dynamicallyDefineDataIdentifier;

        public IInputOutputControlByIdentifier InputOutputControlByIdentifier => this.inputOutputControlByIdentifier;

        public ILinkControl LinkControl => this.linkControl;

        public ISecurityAccess SecurityAccess => this.securityAccess;

        public IRoutineControl RoutineControl => this.routineControl;

        public IReadMemoryByAddress ReadMemoryByAddress => this.readMemoryByAddress;

        public IWriteMemoryByAddress WriteMemoryByAddress => this.writeMemoryByAddress;

        public IWriteDataByIdentifier WriteDataByIdentifier => this.writeDataByIdentifier;

        public ITesterPresent TesterPresent => this.testerPresent;

        public IControlDTCSetting ControlDTCSetting => this.controlDTCSetting;

        public ICommunicationControl CommunicationControl => this.communicationControl;

        public IReadDataByPeriodicIdentifier ReadDataByPeriodicIdentifier => this.readDataByPeriodicIdentifier;

        /// <summary>
        /// The lookup by identifier is left entirely to ServiceIndexer, which receives this object
        /// and the identifier.
        /// </summary>
        public IServiceBase this[ServiceIdentifier si] => ServiceIndexer.Get(this, si);

        /// <summary>
        /// The generic service of the identifier; existing tells whether it was made before.
        /// </summary>
        public IGenericService CreateGenericService(byte serviceIdentifier, byte responseServiceIdentifier, out bool existing)
        {
            // Holding the lock across lookup and insert keeps two threads asking for the same
            // identifier from creating two services, and keeps Add from throwing on a duplicate
            // key.
            lock (this.genericServices)
            {
                GenericService service;
                // For example, a first call with identifiers 0xA0 and 0xE0 creates a service and
                // sets existing to false. A later call with 0xA0 and 0xE1 returns that same
                // service with existing true, and 0xE1 is not used.
                existing = this.genericServices.TryGetValue(serviceIdentifier, out service);
                if (!existing)
                {
                    service = new GenericService(this.coordinator, serviceIdentifier, responseServiceIdentifier);
                    this.genericServices.Add(serviceIdentifier, service);
                }

                return service;
            }
        }

        /// <summary>
        /// Closing the handlers is done entirely by the coordinator.
        /// </summary>
        public void StopAllSessionHandlers()
        {
            this.coordinator.CloseAllSessionHandlers();
        }

        /// <summary>
        /// The new value becomes the default that services fall back to when a request passes no
        /// timing. The value held before the change is returned, so a caller can restore it later.
        /// </summary>
        public TimingParameters SetTiming(TimingParameters param)
        {
            TimingParameters previous = this.coordinator.DefaultTiming;
            this.coordinator.DefaultTiming = param;
            return previous;
        }

        /// <summary>
        /// Reads the coordinator's current default directly, so a change made through SetTiming is
        /// visible here at once.
        /// </summary>
        public TimingParameters GetTiming()
        {
            return this.coordinator.DefaultTiming;
        }

        /// <summary>
        /// This property only maps to the coordinator's tester present setting and keeps no value
        /// of its own, like the three properties after it.
        /// </summary>
        public bool AutomaticSessionHandling
        {
            get { return this.coordinator.AutomaticallyHandleTesterPresent; }
            set { this.coordinator.AutomaticallyHandleTesterPresent = value; }
        }

        public bool AutomaticFlowControl
        {
            get { return this.coordinator.AutomaticFlowControl; }
            set { this.coordinator.AutomaticFlowControl = value; }
        }

        /// <summary>
        /// No range check is made here, so whatever value is given goes straight to the
        /// coordinator, including zero.
        /// </summary>
        public ushort SimultaneousPhysicalRequestsMax
        {
            get { return this.coordinator.SimultaneousPhysicalRequestsMax; }
            set { this.coordinator.SimultaneousPhysicalRequestsMax = value; }
        }

        public uint LinkControlTransmissionPauseMs
        {
            get { return this.coordinator.LinkControlTransmissionPauseMs; }
            set { this.coordinator.LinkControlTransmissionPauseMs = value; }
        }

        public void Dispose()
        {
            // The data link is detached from the periodic service first, and only then is the
            // shared coordinator disposed.
            this.readDataByPeriodicIdentifier.Iso11898DatalinkLayerServices = null;
            this.coordinator.Dispose();
        }
    }
}
