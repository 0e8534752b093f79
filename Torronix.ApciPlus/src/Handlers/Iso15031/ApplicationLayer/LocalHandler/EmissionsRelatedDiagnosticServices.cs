/*
 * The ISO 15031-5 (OBD) application layer of one ISO 15765 network layer. Its services share the
 * network layer's coordinator with the ISO 14229 services.
 */
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler;

namespace Torronix.ApciPlus.Handlers.Iso15031.ApplicationLayer.LocalHandler
{
    /// <summary>
    /// Builds eight service objects once, in the constructor. Each one is given the same
    /// coordinator, so requests from all of them go through one shared object.
    /// </summary>
    internal class EmissionsRelatedDiagnosticServices : IEmissionsRelatedDiagnosticServices
    {
        /// <summary>
        /// Obtained from TorronixCoordinator.GetInstace rather than created here, so this class
        /// does not own it. That is why Dispose leaves it alone.
        /// </summary>
        private readonly TorronixCoordinator coordinator;

        public EmissionsRelatedDiagnosticServices(ICommunicationServices networkLayer)
        {
            // Has to run before the services are built, because every constructor below takes this
            // coordinator.
            this.coordinator = TorronixCoordinator.GetInstace(networkLayer);
            // Each service passes its own request and positive reply ids to ServiceBase, as
            // ClearResetEmissionRelatedDiagnosticInformation does with 0x04 and 0x44.
            this.RequestCurrentPowertrainDiagnosticData = new RequestCurrentPowertrainDiagnosticData(this.coordinator);
            this.RequestPowertrainFreezeFrameData = new RequestPowertrainFreezeFrameData(this.coordinator);
            this.RequestEmissionRelatedDiagnosticTroubleCodes = new RequestEmissionRelatedDiagnosticTroubleCodes(this.coordinator);
            this.ClearResetEmissionRelatedDiagnosticInformation = new ClearResetEmissionRelatedDiagnosticInformation(this.coordinator);
            this.RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems = new RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems(this.coordinator);
            this.RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle = new RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle(this.coordinator);
            this.RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus = new RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus(this.coordinator);
            this.RequestVehicleInformation = new RequestVehicleInformation(this.coordinator);
        }

        /// <summary>
        /// All eight properties are set only in the constructor, so callers get the same service
        /// object on every access.
        /// </summary>
        public IRequestCurrentPowertrainDiagnosticData RequestCurrentPowertrainDiagnosticData { get; private set; }

        public IRequestPowertrainFreezeFrameData RequestPowertrainFreezeFrameData { get; private set; }

        public IRequestEmissionRelatedDiagnosticTroubleCodes RequestEmissionRelatedDiagnosticTroubleCodes { get; private set; }

        public IClearResetEmissionRelatedDiagnosticInformation ClearResetEmissionRelatedDiagnosticInformation { get; private set; }

        public IRequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems { get; private set; }

        public IRequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle { get; private set; }

        public IRequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus { get; private set; }

        public IRequestVehicleInformation RequestVehicleInformation { get; private set; }

        /// <summary>
        /// The coordinator belongs to the network layer and is shared, so it stays.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
