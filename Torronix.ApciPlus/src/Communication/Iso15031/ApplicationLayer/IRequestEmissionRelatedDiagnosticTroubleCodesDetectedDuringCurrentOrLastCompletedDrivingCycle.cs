/*
 * Declares the request contract for emission-related trouble codes from the current or last
 * completed driving cycle, with results coming back through the inherited ReqConfirm and Confirm
 * events.
 */
using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// An interface to send a request for diagnostic trouble codes
    /// </summary>
    public interface IRequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle : ApplicationLayerBase.IServiceBase
    {
        void Request(RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle.RequestParams request);
        /// <summary>
        /// Matches the first overload but also takes an Action to pass along with the request.
        /// </summary>
        void Request(RequestEmissionRelatedDiagnosticTroubleCodesDetectedDuringCurrentOrLastCompletedDrivingCycle.RequestParams request, Action beforeSendingRequest);
    }
}
