/*
 * Routing activation request whose payload is a 2-byte source address, a 1-byte activation type, 4
 * reserved ISO bytes and optionally 4 OEM bytes, so 7 or 11 bytes. Public constructors build the
 * payload through chained CreatePayload overloads, each appending to the shorter form. They hand
 * the result to the private constructor, which adds the header. The byte-array constructor parses
 * instead and needs at least 7 payload bytes.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    public class RoutingActivationRequest : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 7;

        public RoutingActivationRequest(byte[] data)
            : base(data, PayloadType.RoutingActivationRequest, ThisPayloadMinLength)
        {
        }

        private RoutingActivationRequest(List<byte> payload)
            : base(PayloadType.RoutingActivationRequest, payload)
        {
        }

        public RoutingActivationRequest(ushort sourceAddress, RoutingActivationType activationType)
            : this(CreatePayload(sourceAddress, activationType))
        {
        }

        public RoutingActivationRequest(ushort sourceAddress, RoutingActivationType activationType, byte[] reservedIso13400)
            : this(CreatePayload(sourceAddress, activationType, reservedIso13400))
        {
        }

        public RoutingActivationRequest(ushort sourceAddress, RoutingActivationType activationType, byte[] reservedIso13400, byte[] reservedOem)
            : this(CreatePayload(sourceAddress, activationType, reservedIso13400, reservedOem))
        {
        }

        public ushort SourceAddress
        {
            get
            {
                return PayloadToUint16(0);
            }
        }

        public RoutingActivationType ActivationType
        {
            get
            {
                return (RoutingActivationType)PayloadToByte(2);
            }
        }

        public byte[] ReservedIso13400
        {
            get
            {
                // The reserved ISO bytes are payload offsets 3 to 6, right after the source
                // address and activation type.
                return PayloadToByteArray(3, 4);
            }
        }

        public byte[] ReservedOem
        {
            get
            {
                // The OEM field counts as present only from 11 payload bytes; 7 to 10 bytes give
                // null.
                if (PayloadLength >= 11)
                {
                    return PayloadToByteArray(7, 4);
                }
                else
                {
                    return null;
                }
            }
        }

        private static List<byte> CreatePayload(ushort sourceAddress, RoutingActivationType activationType, byte[] reservedIso13400, byte[] reservedOem)
        {
            // Both reserved arrays must be exactly 4 bytes so the getters' fixed offsets line up.
            // To omit the OEM field, use the shorter overload.
            Check.Require(Log, reservedOem.Length == 4, "reservedOem", "ReservedOem must be 4 bytes.");

            var payload = CreatePayload(sourceAddress, activationType, reservedIso13400);
            payload.AddRange(reservedOem);
            return payload;
        }

        private static List<byte> CreatePayload(ushort sourceAddress, RoutingActivationType activationType, byte[] reservedIso13400)
        {
            Check.Require(Log, reservedIso13400.Length == 4, "reservedIso13400", "ReservedIso13400 must be 4 bytes.");

            var payload = new List<byte>();
            payload.AddRange(ToBytes(sourceAddress));
            payload.Add((byte)activationType);
            payload.AddRange(reservedIso13400);
            return payload;
        }

        private static List<byte> CreatePayload(ushort sourceAddress, RoutingActivationType activationType)
        {
            // Zero-filled reserved bytes give a 7-byte payload and a 15-byte message.
            return CreatePayload(sourceAddress, activationType, new byte[4]);
        }

        private static readonly DoubleLog Log = new DoubleLog(typeof(RoutingActivationRequest));
    }
}
