using System;
using Torronix.ApciPlus.Communication.Iso11898.DatalinkLayer;
using Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

namespace Torronix.ApciPlus.Communication.Iso15031.ApplicationLayer
{
    /// <summary>
    /// An interface to send a request for current powertrain diagnostic data
    /// </summary>
    public interface IRequestCurrentPowertrainDiagnosticData : ApplicationLayerBase.IServiceBase
    {
        /// <summary>
        /// Sends the request. Results come back asynchronously through the Confirm event, not as a
        /// return value.
        /// </summary>
        void Request(RequestCurrentPowertrainDiagnosticData.RequestParams request);

        /// <summary>
        /// beforeSendingRequest runs just before the request goes out, so handlers can be attached
        /// before any response can arrive.
        /// </summary>
        void Request(RequestCurrentPowertrainDiagnosticData.RequestParams request, Action beforeSendingRequest);
    }
}
