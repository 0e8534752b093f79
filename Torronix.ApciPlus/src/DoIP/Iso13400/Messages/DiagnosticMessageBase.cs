/*
 * Shared base for diagnostic messages and their acknowledges. Every payload starts with a 2-byte
 * source address and a 2-byte target address, followed by bytes the subclass supplies. For
 * parsing, subclasses pass their own payload type and minimum length; for building, they pass
 * their extra bytes.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal abstract class DiagnosticMessageBase : DoipMessageBase
    {
        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        protected DiagnosticMessageBase(byte[] data, PayloadType expectedType, uint expectedMinLength)
            : base(data, expectedType, expectedMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        protected DiagnosticMessageBase(PayloadType payloadType, ushort sourceAddress, ushort targetAddress, IEnumerable<byte> additionalPayload)
            : base(payloadType, CreatePayload(sourceAddress, targetAddress, additionalPayload))
        {
        }

        /// <summary>
        /// Tester address of the sending Ethernet-DoIP node.
        /// </summary>
        public ushort SourceAddress
        {
            get { return PayloadToUint16(0); }
        }

        /// <summary>
        /// The Ethernet-DoIP node address the message is targeted to, either the tester address of the Ethernet-DoIP node or a functional address.
        /// </summary>
        public ushort TargetAddress
        {
            get { return PayloadToUint16(2); }
        }

        private static List<byte> CreatePayload(ushort sourceAddress, ushort targetAddress, IEnumerable<byte> additionalPayload)
        {
            List<byte> payload = new List<byte>();
            payload.AddRange(ToBytes(sourceAddress));
            payload.AddRange(ToBytes(targetAddress));
            // The extra bytes go after the addresses, so subclass fields start at payload offset
            // 4; a null sequence makes AddRange throw ArgumentNullException.
            payload.AddRange(additionalPayload);
            return payload;
        }
    }
}
