/*
 * Vehicle identification request with no payload. A built instance is header-only, 8 bytes. It
 * carries version 0xFF because the base class picks DefaultVersion for this payload type.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// Vehicle identification request message considerations:
    ///
    /// ISO-13400-2:2012:
    /// see Table 15: VIR and VIR message formats 5
    /// 
    /// 1. Generic DoIP header: protocol version 0xFF and inverse version 0x00, as required for diagnostics tester device ECU discovery.
    /// Both the diagnostics tester device as well as the DoIP entity shall check this protocol version and inverse protocol version.
    /// For detailed information about the generic DoIP header handling, please refer to 6.3.1.
    /// 2. A null payload length of 0x00
    /// </summary>
    internal class VehicleIdentificationRequest : DoipMessageBase
    {
        /// <summary>
        /// A zero minimum means any declared payload length passes parsing. Bytes up to the
        /// declared length are kept and the rest trimmed.
        /// </summary>
        private const uint ThisPayloadMinLength = 0;

        public VehicleIdentificationRequest(byte[] data)
            : base(data, PayloadType.VehicleIdentificationRequest, ThisPayloadMinLength)
        {
        }

        public VehicleIdentificationRequest()
            : base(PayloadType.VehicleIdentificationRequest)
        {
        }
    }
}
