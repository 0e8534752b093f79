/*
 * Vehicle identification request carrying an EID. It is built from an Eid's bytes, or parsed with
 * a 6-byte minimum and read back by wrapping the first six payload bytes in a new Eid.
 */
using System.Linq;
using Torronix.ApciPlus.DoIP.Entities;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// Vehicle identification request with EID message considerations:
    ///
    /// ISO-13400-2:2012:
    /// see Table 15: VIR and VIR message formats 5
    /// 
    /// 1. Generic DoIP header: protocol version 0xFF and inverse version 0x00, as required for diagnostics tester device ECU discovery.
    /// Both the diagnostics tester device as well as the DoIP entity shall check this protocol version and inverse protocol version.
    /// For detailed information about the generic DoIP header handling, please refer to 6.3.1.
    /// 2. The payload for this VIR message shall be 6-byte long containing the registered EID value of the DoIP entity
    /// </summary>
    internal class VehicleIdentificationRequestWithEid : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 6;

        public VehicleIdentificationRequestWithEid(byte[] data)
            : base(data, PayloadType.VehicleIdentificationRequestEid, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// The payload is whatever eid.GetBytes returns. It must be 6 bytes for a received copy to
        /// pass the minimum and for Eid to read the same value back.
        /// </summary>
        public VehicleIdentificationRequestWithEid(Eid eid)
            : base(PayloadType.VehicleIdentificationRequestEid, eid.GetBytes().ToList())
        {
        }

        public Eid Eid
        {
            get
            {
                // Creates a new Eid on each read; payload bytes after the sixth are ignored.
                return new Eid(PayloadToByteArray(0, 6));
            }
        }
    }
}
