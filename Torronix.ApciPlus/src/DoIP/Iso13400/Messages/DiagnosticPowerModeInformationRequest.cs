/*
 * Diagnostic power mode information request with an empty payload. One constructor parses received
 * bytes, which the base checks against this payload type and a minimum length of 0; the other
 * builds an outgoing request.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Diagnostic Power Mode Information Request.
    /// </summary>
    internal class DiagnosticPowerModeInformationRequest : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 0;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DiagnosticPowerModeInformationRequest(byte[] data)
            : base(data, PayloadType.DiagnosticPowerModeInformationRequest, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public DiagnosticPowerModeInformationRequest()
            : base(PayloadType.DiagnosticPowerModeInformationRequest)
        {
        }
    }
}
