/*
 * Authentication request whose payload holds the source address in bytes 0 and 1, the
 * authentication method in byte 2, the security access type in byte 3 and the security data from
 * byte 4 on. Parsing checks the payload type and a 4-byte minimum. Building always writes the
 * Permanent method and appends the security data only when it is given.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class AuthenticationRequest : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 4;
        private static readonly DoubleLog Log = new DoubleLog(typeof(AuthenticationRequest));

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public AuthenticationRequest(byte[] data)
            : base(data, PayloadType.AuthenticationRequest, ThisPayloadMinLength)
        {
        }
        /// <summary>
        /// Initializes a new instance from information.
        /// </summary>
        public AuthenticationRequest(ushort sourceAddress, SecurityAccessType securityAccessType, byte[] securityData)
            : base(PayloadType.AuthenticationRequest, CreatePayload(sourceAddress, securityAccessType, securityData))
        {
        }

        public ushort SourceAddress
        {
            get { return PayloadToUint16(0); }
        }

        public AuthenticationMethod AuthenticationMethod
        {
            get { return (AuthenticationMethod)PayloadToByte(2); }
        }

        public SecurityAccessType SecurityAccessType
        {
            get { return (SecurityAccessType)PayloadToByte(3); }
        }

        public byte[] SecurityKey
        {
            get
            {
                return Bytes.LongLength >= 4 ? PayloadToByteArray(4, (int)PayloadLength - 4) : null;
            }
        }

        private static List<byte> CreatePayload(ushort sourceAddress, SecurityAccessType securityAccessType, byte[] securityData)
        {
            // SendKey needs key bytes, while other access types, such as RequestSeed, may pass
            // null and get a 4-byte payload.
            Check.Require(Log, securityAccessType != SecurityAccessType.SendKey || securityData != null, "securityData", "Key must not be null.");
            List<byte> payload = new List<byte>();
            payload.AddRange(ToBytes(sourceAddress));
            payload.Add((byte)AuthenticationMethod.SeedKey);
            payload.Add((byte)securityAccessType);
            if (securityData != null)
            {
                // Example: SendKey with a 4-byte key gives an 8-byte payload, and SecurityKey then
                // returns payload bytes 4 to 7.
                payload.AddRange(securityData);
            }
            return payload;
        }
    }
}
