/*
 * Represents a DoIP entity status response, either parsed from received bytes or built from
 * values. Parsing checks the payload type and a 3-byte minimum payload. Building assembles the
 * payload with CreatePayload and passes it to the base class, which adds the header. Each getter
 * reads a fixed payload offset through the base helpers: byte 0 is the node type, 1 the maximum
 * concurrent sockets, 2 the open sockets, and 3 to 6 the optional maximum data size.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class DoipEntityStatusResponse : DoipMessageBase, IDoipEntityStatusResponse
    {
        /// <summary>
        /// Only the three one-byte fields are required, so a payload without the max data size
        /// still parses.
        /// </summary>
        private const uint ThisPayloadMinLength = 3;

        public DoipEntityStatusResponse(byte[] data)
            : base(data, PayloadType.DoIPEntityStatusResponse, ThisPayloadMinLength)
        {
        }

        public DoipEntityStatusResponse(NodeType nodeType, byte maxConcurrentTcpSockets, byte currentlyOpenTcpSockets)
            : base(PayloadType.DoIPEntityStatusResponse, CreatePayload(nodeType, maxConcurrentTcpSockets, currentlyOpenTcpSockets))
        {
        }

        public DoipEntityStatusResponse(NodeType nodeType, byte maxConcurrentTcpSockets, byte currentlyOpenTcpSockets, uint maxDataSize)
            : base(PayloadType.DoIPEntityStatusResponse, CreatePayload(nodeType, maxConcurrentTcpSockets, currentlyOpenTcpSockets, maxDataSize))
        {
        }

        public NodeType NodeType
        {
            get
            {
                return (NodeType)PayloadToByte(0);
            }
        }

        public byte MaxConcurrentTcpSockets
        {
            get
            {
                return PayloadToByte(1);
            }
        }

        public byte CurrentlyOpenTcpSockets
        {
            get
            {
                return PayloadToByte(2);
            }
        }

        public uint? MaxDataSize
        {
            get
            {
                // A built payload is either 3 or 7 bytes long. A received payload of 4 to 6 bytes
                // also gives null rather than a partial value.
                if (PayloadLength >= 7)
                {
                    return PayloadToUint32(3);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Appends the 4-byte max data size after the 3-byte base payload, giving a 7-byte payload
        /// and a 15-byte message.
        /// </summary>
        private static List<byte> CreatePayload(NodeType nodeType, byte maxConcurrentTcpSockets, byte currentlyOpenTcpSockets, uint maxDataSize)
        {
            var payload = CreatePayload(nodeType, maxConcurrentTcpSockets, currentlyOpenTcpSockets);
            payload.AddRange(ToBytes(maxDataSize));
            return payload;
        }

        private static List<byte> CreatePayload(NodeType nodeType, byte maxConcurrentTcpSockets, byte currentlyOpenTcpSockets)
        {
            return new List<byte>()
            {
                (byte)nodeType,
                maxConcurrentTcpSockets,
                currentlyOpenTcpSockets,
            };
        }
    }
}
