/*
 * Vehicle identification response whose payload is a VIN (17 bytes, ISO-8859-1), a logical address
 * (2), an EID (6), a GID (6), a further-action byte (1) and an optional sync status (1), so 32 or
 * 33 bytes. Constructors append the fields in that order, and the six-argument one adds sync
 * status; the byte-array constructor parses with a 32-byte minimum. Getters read fixed offsets 0,
 * 17, 19, 25, 31 and 32. They treat a VIN, EID or GID made entirely of 0x00 or entirely of 0xFF as
 * unset, returning an empty string or null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.DoIP.Entities;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// Vehicle identification response message considerations:
    ///
    /// ISO-13400-2:2012:
    /// see Table 15: VIR and VIR message formats 5
    /// 
    /// 1. Generic DoIP header: protocol version 0x02 and inverse version 0xFD.
    /// The diagnostics tester device as well as the DoIP entity shall check this protocol version and inverse protocol version.
    /// For detailed information about the generic DoIP header handling, please refer to 6.3.1.
    /// 
    /// 2. The DoIP entity shall fill all relevant fields with addressed value and type as shown Table 15. Bytes reserved for further use shall be set to 0x00.
    /// See Table 17: VIR and VAM message parameters description 8
    /// for details of used parameters.
    /// 
    /// 3. If no EID or GID value is set, the related field shall be filled with 0x00
    /// 
    /// 4. Sync_status parameter shall only be returned by DoIP entity supporting automatic timing synchronization in the network.
    /// See Table 16: Synchronization status parameter definition for Sync_status bit field states.
    /// If a DoIP entity does not support automatic timing synchronization, this parameter shall be set to 0x00.
    /// 
    /// 5. Required to identify if further action is required by the diagnostic tester device to activate routing.
    /// If this parameter is not used, Further_action_required parameter parameter shall be set to 0x00.
    /// </summary>
    /// <remarks>
    /// see Table 16: Synchronization status parameter definition for Sync_status bit field states.
    /// </remarks>
    internal class VehicleIdentificationResponse : DoipMessageBase
    {
        /// <summary>
        /// 17 + 2 + 6 + 6 + 1 = 32 bytes for the mandatory fields; sync status is the only optional
        /// byte.
        /// </summary>
        private const uint ThisPayloadMinLength = 32;

        public VehicleIdentificationResponse(byte[] data)
            : base(data, PayloadType.VehicleIdentificationResponse, ThisPayloadMinLength)
        {
        }

        public VehicleIdentificationResponse(string vin, ushort logicalAddress, Eid eid, Gid gid, byte furtherActionRequired)
            : base(PayloadType.VehicleIdentificationResponse, CreatePayload(vin, logicalAddress, eid, gid, furtherActionRequired))
        {
        }

        public VehicleIdentificationResponse(string vin, ushort logicalAddress, Eid eid, Gid gid, byte furtherActionRequired, byte syncStatus)
            : base(PayloadType.VehicleIdentificationResponse, CreatePayload(vin, logicalAddress, eid, gid, furtherActionRequired, syncStatus))
        {
        }

        /// <summary>
        /// server VIN
        /// </summary>
        public string Vin
        {
            get
            {
                var bytes = PayloadToByteArray(0, 17);
                // A VIN of seventeen 0x00 bytes or seventeen 0xFF bytes returns an empty string
                // instead of decoded filler characters.
                if (IsInvalidValue(bytes))
                {
                    return string.Empty;
                }
                return VinEncoding.GetString(bytes, 0, 17);
            }
        }

        /// <summary>
        /// DoIP Entity Logicial Address, shall not be equal to 0x00
        /// </summary>
        public ushort LogicalAddress { get { return PayloadToUint16(17); } }

        /// <summary>
        /// DoIP Entity EID
        /// </summary>
        public Eid Eid
        {
            get
            {
                // The EID occupies payload offsets 19 to 24, after the VIN and the logical
                // address.
                var bytes = PayloadToByteArray(19, 6);
                if (IsInvalidValue(bytes))
                {
                    return null;
                }
                return new Eid(bytes);
            }
        }

        /// <summary>
        /// DoIP Entity GID
        /// </summary>
        public Gid Gid
        {
            get
            {
                // The GID occupies payload offsets 25 to 30. It uses the same all-0x00 or all-0xFF
                // rule as the EID, so an unset GID reads as null.
                var bytes = PayloadToByteArray(25, 6);
                if (IsInvalidValue(bytes))
                {
                    return null;
                }
                return new Gid(bytes);
            }
        }

        /// <summary>
        /// Further action code. See Table 18: VAM further action codes
        /// </summary>
        public byte FurtherActionRequired { get { return PayloadToByte(31); } }

        /// <summary>
        /// Synchronization Status byte. See Table 16: Synchronization status parameter definition
        /// </summary>
        public byte? SyncStatus
        {
            get
            {
                // Sync status exists only when the payload reaches 33 bytes; a 32-byte payload
                // gives null.
                if (PayloadLength >= 33)
                {
                    return PayloadToByte(32);
                }

                return null;
            }
        }

        private static List<byte> CreatePayload(string vin, ushort logicalAddress, Eid eid, Gid gid, byte furtherActionRequired, byte syncStatus)
        {
            // Sync status goes after the further-action byte, making a 33-byte payload.
            var payload = CreatePayload(vin, logicalAddress, eid, gid, furtherActionRequired);
            payload.Add(syncStatus);
            return payload;
        }

        private static List<byte> CreatePayload(string vin, ushort logicalAddress, Eid eid, Gid gid, byte furtherActionRequired)
        {
            var payload = new List<byte>();
            // Throws ArgumentException unless the VIN encodes to exactly 17 bytes, so the later
            // fields keep their offsets.
            payload.AddRange(VinToBytes(vin));
            payload.AddRange(ToBytes(logicalAddress));
            // The EID and GID bytes must be 6 each for the getters' fixed offsets 19, 25 and 31 to
            // line up.
            payload.AddRange(eid.GetBytes());
            payload.AddRange(gid.GetAddressBytes());
            payload.Add(furtherActionRequired);
            return payload;
        }

        private static Encoding VinEncoding
        {
            get
            {
                return Encoding.GetEncoding("iso-8859-1");
            }
        }

        private static IEnumerable<byte> VinToBytes(string vin)
        {
            var bytes = VinEncoding.GetBytes(vin);
            if (bytes.Length != 17)
            {
                throw new ArgumentException("The VIN must be 17 characters.");
            }

            return bytes;
        }

        /// <summary>
        /// Returns true only when the first byte is 0x00 or 0xFF and every other byte equals it.
        /// For example, 00 00 00 00 00 00 gives true, while FF FF FF FF FF 00 and 01 01 01 01 01 01
        /// give false.
        /// </summary>
        private static bool IsInvalidValue(byte[] bytes)
        {
            if (bytes[0] == 0x00 || bytes[0] == 0xFF)
            {
                for (var i = 1; i < bytes.Length; ++i)
                {
                    if (bytes[0] != bytes[i])
                    {
                        return false;
                    }
                }
                // All items equal to the first item
                return true;
            }
            return false;
        }

        private static readonly DoubleLog Log = new DoubleLog(typeof(VehicleIdentificationResponse));
    }
}
