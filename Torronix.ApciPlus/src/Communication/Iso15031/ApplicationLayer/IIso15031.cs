/*
 * Collects the ISO 15031 emission-related diagnostic services behind get-only properties, one for
 * each service interface: current data, freeze frames, trouble codes, clearing, monitoring
 * results, driving-cycle codes, permanent codes and vehicle information. Each service interface
 * extends IServiceBase, so its requests go out through Request and results come back through
 * ReqConfirm and Confirm.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// An interface where all services are represented as an interface
    /// </summary>
    public interface IIso15031
    {
        IRequestCurrentPowertrainDiagnosticData RequestCurrentPowertrainDiagnosticData { get; }
        IRequestPowertrainFreezeFrameData RequestPowertrainFreezeFrameData { get; }

        IRequestEmissionRelatedDiagnosticTroubleCodes RequestEmissionRelatedDiagnosticTroubleCodes { get; }
        /// <summary>
        /// Its Request returns nothing, so the result of a clear request is read from the events
        /// this service inherits from IServiceBase.
        /// </summary>
        IClearResetEmissionRelatedDiagnosticInformation ClearResetEmissionRelatedDiagnosticInformation { get; }

        IRequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems { get; }

        IRequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle { get; }
        IRequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus { get; }

        IRequestVehicleInformation RequestVehicleInformation { get; }
    }
}
