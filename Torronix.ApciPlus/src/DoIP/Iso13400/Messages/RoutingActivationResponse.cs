/*
 * Routing activation response whose payload is the tester logical address (2 bytes), the entity
 * logical address (2), a response code (1), 4 reserved ISO bytes and optionally 4 OEM bytes, so 9
 * or 13 bytes. Construction mirrors the request: chained CreatePayload overloads each append to
 * the shorter form, and a private constructor adds the header. The byte-array constructor parses
 * with a 9-byte minimum, and getters read fixed payload offsets 0, 2, 4, 5 and 9.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    public class RoutingActivationResponse : DoipMessageBase, IRoutingActivationResponse
    {
        private const uint ThisPayloadMinLength = 9;

        public RoutingActivationResponse(byte[] data)
            : base(data, PayloadType.RoutingActivationResponse, ThisPayloadMinLength)
        {
        }

        private RoutingActivationResponse(List<byte> payload)
            : base(PayloadType.RoutingActivationResponse, payload)
        {
        }

        public RoutingActivationResponse(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode)
            : this(CreatePayload(logicalAddressTester, logicalAddressDoipEntity, responseCode))
        {
        }

        public RoutingActivationResponse(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode, byte[] reservedIso13400)
            : this(CreatePayload(logicalAddressTester, logicalAddressDoipEntity, responseCode, reservedIso13400))
        {
        }

        public RoutingActivationResponse(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode, byte[] reservedIso13400, byte[] reservedOem)
            : this(CreatePayload(logicalAddressTester, logicalAddressDoipEntity, responseCode, reservedIso13400, reservedOem))
        {
        }

        public ushort LogicalAddressTester
        {
            get
            {
                return PayloadToUint16(0);
            }
        }

        public ushort LogicalAddressDoipEntity
        {
            get
            {
                return PayloadToUint16(2);
            }
        }

        public RoutingActivationResponseCode ResponseCode
        {
            get
            {
                // The response code sits at payload offset 4, after the two addresses. It is cast
                // without a range check.
                return (RoutingActivationResponseCode)PayloadToByte(4);
            }
        }

        public byte[] ReservedIso13400
        {
            get
            {
                // The reserved ISO bytes are payload offsets 5 to 8.
                return PayloadToByteArray(5, 4);
            }
        }

        public byte[] ReservedOem
        {
            get
            {
                // The OEM field counts as present only from 13 payload bytes; 9 to 12 bytes give
                // null.
                if (PayloadLength >= 13)
                {
                    return PayloadToByteArray(9, 4);
                }
                else
                {
                    return null;
                }
            }
        }

        private static List<byte> CreatePayload(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode, byte[] reservedIso13400, byte[] reservedOem)
        {
            // Unlike the request, this overload accepts a null OEM array, which yields the same
            // 9-byte payload as the shorter overload. Any non-null array must be exactly 4 bytes.
            Check.Require(Log, reservedOem == null || reservedOem.Length == 4, "reservedOem", "ReservedOem must be null or 4 bytes.");

            var payload = CreatePayload(logicalAddressTester, logicalAddressDoipEntity, responseCode, reservedIso13400);
            if (reservedOem != null)
            {
                payload.AddRange(reservedOem);
            }

            return payload;
        }

        private static List<byte> CreatePayload(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode, byte[] reservedIso13400)
        {
            // The 4-byte length keeps the response code at offset 4 and the optional OEM field at
            // offset 9.
            Check.Require(Log, reservedIso13400.Length == 4, "reservedIso13400", "ReservedIso13400 must be 4 bytes.");

            var payload = new List<byte>();
            payload.AddRange(ToBytes(logicalAddressTester));
            payload.AddRange(ToBytes(logicalAddressDoipEntity));
            payload.Add((byte)responseCode);
            payload.AddRange(reservedIso13400);

            return payload;
        }

        private static List<byte> CreatePayload(ushort logicalAddressTester, ushort logicalAddressDoipEntity, RoutingActivationResponseCode responseCode)
        {
            // Zero-filled reserved bytes give a 9-byte payload and a 17-byte message.
            return CreatePayload(logicalAddressTester, logicalAddressDoipEntity, responseCode, new byte[4]);
        }

        private static readonly DoubleLog Log = new DoubleLog(typeof(RoutingActivationResponse));
    }
}
