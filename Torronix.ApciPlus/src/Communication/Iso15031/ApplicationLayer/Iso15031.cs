/*
 * Holds the ISO 15031 service identifier codes and the negative response codes for the
 * emission-related services. Each response identifier is its request identifier plus 0x40.
 */
namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// The request codes skip 0x05 and 0x08, so the response codes skip 0x45 and 0x48.
    /// </summary>
    public enum ServiceIdentifier
    {
        //RequestServicesRequest
        RequestCurrentPowertrainDiagnosticData = 0x01,
        RequestPowertrainFreezeFrameData = 0x02,
        RequestEmissionRelatedDiagnosticTroubleCodes = 0x03,
        ClearResetEmissionRelatedDiagnosticInformation = 0x04,
        RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystems = 0x06,
        RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle = 0x07,
        RequestVehicleInformation = 0x09,
        RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatus = 0x0A,

        //RequestServicesResponse
        RequestCurrentPowertrainDiagnosticDataResponse = 0x41,
        RequestPowertrainFreezeFrameDataResponse = 0x42,
        RequestEmissionRelatedDiagnosticTroubleCodesResponse = 0x43,
        ClearResetEmissionRelatedDiagnosticInformationResponse = 0x44,
        RequestOnBoardMonitoringTestResultsForSpecificMonitoredSystemsResponse = 0x46,
        RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycleResponse = 0x47,
        RequestVehicleInformationResponse = 0x49,
        RequestEmissionRelatedDiagnosticTroubleCodesWithPermanentStatusResponse = 0x4A
    }

    /// <summary>
    /// Only three negative response codes are listed here.
    /// </summary>
    public enum NegativeResponseCode
    {
        BusyRepeatRequest = 0x21,
        ConditionsNotCorrect = 0x22,
        /// <summary>
        /// 0x78 is the only code here above 0x22.
        /// </summary>
        RequestCorrectlyReceivedMessagePending = 0x78
    }
}
