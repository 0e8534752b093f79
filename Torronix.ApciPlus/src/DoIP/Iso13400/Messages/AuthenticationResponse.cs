/*
 * Authentication response whose payload holds the tester address in bytes 0 and 1 and the DoIP
 * entity address in bytes 2 and 3. Then come one byte each for method, security access type and
 * result, and the seed from byte 7 on. Parsing checks the payload type and a 7-byte minimum, and
 * building always writes the Permanent method. RoutingActivator reads these result, access type
 * and seed fields through IAuthenticationResponse.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    public class AuthenticationResponse : DoipMessageBase, IAuthenticationResponse
    {
        private const uint ThisPayloadMinLength = 7;
        private static readonly DoubleLog Log = new DoubleLog(typeof(AuthenticationResponse));

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public AuthenticationResponse(byte[] data)
            : base(data, PayloadType.AuthenticationResponse, ThisPayloadMinLength)
        {
        }

        public AuthenticationResponse(ushort testerAddress, ushort doipEntityAddress, SecurityAccessType securityAccessType, AuthenticationResult authenticationResult, byte[] securitySeed)
            : base(PayloadType.AuthenticationResponse, CreatePayload(testerAddress, doipEntityAddress, securityAccessType, authenticationResult, securitySeed))
        {
        }

        public ushort TesterAddress
        {
            get { return PayloadToUint16(0); }
        }

        public ushort DoipEntityAddress
        {
            get { return PayloadToUint16(2); }
        }

        public AuthenticationMethod AuthenticationMethod
        {
            get { return (AuthenticationMethod)PayloadToByte(4); }
        }

        public SecurityAccessType SecurityAccessType
        {
            get { return (SecurityAccessType)PayloadToByte(5); }
        }

        public AuthenticationResult AuthenticationResult
        {
            get { return (AuthenticationResult)PayloadToByte(6); }
        }

        public byte[] SecuritySeed
        {
            get
            {
                // A 7-byte payload gives an empty seed, which RoutingActivator treats as all
                // zeros, and a 15-byte payload gives the 8 bytes from offset 7.
                return PayloadLength >= 7 ? PayloadToByteArray(7, (int)PayloadLength - 7) : null;
            }
        }

        private static List<byte> CreatePayload(ushort testerAddress, ushort doipEntityAddress, SecurityAccessType securityAccessType, AuthenticationResult authenticationResult, byte[] securitySeed)
        {
            // A RequestSeed response must carry a seed; other access types may pass null and end
            // up with the 7-byte minimum payload.
            Check.Require(Log, securityAccessType != SecurityAccessType.RequestSeed || securitySeed != null, "securityData", "Key must not be null.");
            List<byte> payload = new List<byte>();
            payload.AddRange(ToBytes(testerAddress));
            payload.AddRange(ToBytes(doipEntityAddress));
            payload.Add((byte)AuthenticationMethod.SeedKey);
            payload.Add((byte)securityAccessType); payload.Add((byte)authenticationResult);
            if (securitySeed != null)
            {
                payload.AddRange(securitySeed);
            }
            return payload;
        }
    }
}
