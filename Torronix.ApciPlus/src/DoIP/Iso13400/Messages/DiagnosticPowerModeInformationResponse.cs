/*
 * Diagnostic power mode information response whose whole payload is one byte holding the power
 * mode. Parsing checks the payload type and a 1-byte minimum. Building writes the mode through
 * CreatePayload, and DiagnosticPowerMode reads the byte at offset 0 back as the enum.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Diagnostic Power Mode Information Response.
    /// </summary>
    internal class DiagnosticPowerModeInformationResponse : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 1;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DiagnosticPowerModeInformationResponse(byte[] data)
            : base(data, PayloadType.DiagnosticPowerModeInformationResponse, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="powerMode">Diagnostic power mode associated with the node replying to Diagnostic Power Mode Information Request</param>
        public DiagnosticPowerModeInformationResponse(DiagnosticPowerMode powerMode)
            : base(PayloadType.DiagnosticPowerModeInformationResponse, CreatePayload(powerMode))
        {
        }

        /// <summary>
        /// Diagnostic power mode associated with the node replying to Diagnostic Power Mode Information Request.
        /// </summary>
        public DiagnosticPowerMode DiagnosticPowerMode
        {
            // A byte with no matching DiagnosticPowerMode member still casts without error and
            // comes back as that raw number.
            get { return (DiagnosticPowerMode)PayloadToByte(0); }
        }

        private static List<byte> CreatePayload(DiagnosticPowerMode powerMode)
        {
            return new List<byte>{(byte)powerMode};
        }
    }
}
