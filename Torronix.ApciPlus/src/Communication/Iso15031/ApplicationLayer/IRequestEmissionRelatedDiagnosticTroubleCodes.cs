using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// An interface to send a request for diagnostic trouble codes
    /// </summary>
    public interface IRequestEmissionRelatedDiagnosticTroubleCodes : ApplicationLayerBase.IServiceBase
    {
        /// <summary>
        /// Requests the stored trouble codes. The codes are delivered later through the Confirm
        /// event.
        /// </summary>
        void Request(RequestEmissionRelatedDiagnosticTroubleCodes.RequestParams request);
        /// <summary>
        /// The callback runs before transmission, which is the place to subscribe to or reset the
        /// result state.
        /// </summary>
        void Request(RequestEmissionRelatedDiagnosticTroubleCodes.RequestParams request, Action beforeSendingRequest);
    }
}
