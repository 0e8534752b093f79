/*
 * Vehicle identification request carrying a VIN as 17 ISO-8859-1 bytes. Building encodes the
 * string and throws ArgumentException unless the result is exactly 17 bytes. Parsing requires 17
 * payload bytes, and Vin decodes the first 17 back into a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// Vehicle identification request with VIN message considerations:
    ///
    /// ISO-13400-2:2012:
    /// see Table 15: VIR and VIR message formats 5
    /// 
    /// 1. Generic DoIP header: protocol version 0xFF and inverse version 0x00, as required for diagnostics tester device ECU discovery.
    /// Both the diagnostics tester device as well as the DoIP entity shall check this protocol version and inverse protocol version.
    /// For detailed information about the generic DoIP header handling, please refer to 6.3.1.
    /// 2. The payload for this VIR message shall be 17-byte long containing the VIN value of the DoIP entity
    /// </summary>
    internal class VehicleIdentificationRequestWithVin : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 17;

        public VehicleIdentificationRequestWithVin(byte[] data)
            : base(data, PayloadType.VehicleIdentificationRequestVin, ThisPayloadMinLength)
        {
        }

        public VehicleIdentificationRequestWithVin(string vin)
            : base(PayloadType.VehicleIdentificationRequestVin, VinToBytes(vin).ToList())
        {
        }

        public string Vin
        {
            get
            {
                return VinEncoding.GetString(PayloadToByteArray(0, 17), 0, 17);
            }
        }

        private static Encoding VinEncoding
        {
            get
            {
                // ISO-8859-1 is a single-byte encoding, so 17 characters always give 17 bytes.
                // Characters outside it are replaced, still one byte each.
                return Encoding.GetEncoding("iso-8859-1");
            }
        }

        private static IEnumerable<byte> VinToBytes(string vin)
        {
            var bytes = VinEncoding.GetBytes(vin);
            // For example, a 16-character VIN gives 16 bytes and throws. A null vin throws inside
            // GetBytes before this check.
            if (bytes.Length != 17)
            {
                throw new ArgumentException("The VIN must be 17 characters.");
            }

            return bytes;
        }
    }
}
