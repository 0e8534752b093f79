/*
 * Alive check response whose payload is only the responding node's 2-byte source address. The base
 * checks received bytes against this payload type and a 2-byte minimum. CreatePayload builds the
 * outgoing form, and SourceAddress reads the same two bytes back from offset 0.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Alive Check Response.
    /// </summary>
    internal class AliveCheckResponse : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 2;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public AliveCheckResponse(byte[] data)
            : base(data, PayloadType.AliveCheckResponse, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance
        /// </summary>
        /// <param name="sourceAddress"> Tester address of the Ethernet-DoIP node (the node replying to an Alive Check Request). </param>
        public AliveCheckResponse(ushort sourceAddress) : base(PayloadType.AliveCheckResponse, CreatePayload(sourceAddress))
        {
        }

        /// <summary>
        /// Tester address of the Ethernet-DoIP node (the node replying to an Alive Check Request).
        /// </summary>
        public ushort SourceAddress
        {
            get { return PayloadToUint16(0); }
        }

        private static List<byte> CreatePayload(ushort sourceAddress)
        {
            List<byte> payload = new List<byte>();
            // The two address bytes are the whole payload, which matches the 2-byte minimum used
            // when parsing.
            payload.AddRange(ToBytes(sourceAddress));
            return payload;
        }
    }
}
