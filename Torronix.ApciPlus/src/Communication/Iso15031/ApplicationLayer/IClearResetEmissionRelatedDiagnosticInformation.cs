using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// An interface to send a request to clear emission related diagnostic information
    /// </summary>
    public interface IClearResetEmissionRelatedDiagnosticInformation : ApplicationLayerBase.IServiceBase
    {
        /// <summary>
        /// Clears stored emission-related diagnostic information in the ECU, so it changes ECU
        /// state rather than just reading it. The outcome arrives through Confirm.
        /// </summary>
        void Request(ClearResetEmissionRelatedDiagnosticInformation.RequestParams request);

        /// <summary>
        /// The callback runs before the clear request is sent, so this is the last point to cancel
        /// or record state before anything is erased.
        /// </summary>
        void Request(ClearResetEmissionRelatedDiagnosticInformation.RequestParams request, Action beforeSendingRequest);
    }
}
