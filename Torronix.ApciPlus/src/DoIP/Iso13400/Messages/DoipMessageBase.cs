/*
 * Holds one whole DoIP message as a byte array: an 8-byte generic header (version, inverse
 * version, 2-byte payload type, 4-byte payload length), then the payload. Every constructor ends
 * in the private byte-array constructor, which stores the bytes and checks the header. Parsing
 * constructors then check the payload type and minimum length and trim trailing bytes. Building
 * constructors first assemble header and payload through CreateMessageBytes. Derived messages read
 * fields through the Payload* helpers, whose offsets count from PayloadIndex, and write multi-byte
 * fields through ToBytes. Callers can test a buffer with IsCompleteMessage before constructing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// Message structure
    ///
    /// Generic Header ->
    /// 
    /// byte 1: DoIP Protocol-version
    ///     - 0xFF = Vehicle identification Request
    ///     - 0x01 = Protocol version 1
    ///     - 0x02 = Protocol version 2
    ///     - [0x03-0xFE] = Reserved by this document
    /// byte 2:
    ///     - This byte is the bitwise inverse of the protocol version to check
    ///       for consistent values, i.e. “0xFF – Protocol_version”.
    ///     - In case where the protocol version is 0xFF the inverse protocol version value is
    ///       0x00, as used for vehicle identification request messages.
    /// byte 3-4: Payload type,
    /// byte 5-8: payload-length
    /// </summary>
    public abstract class DoipMessageBase : IDoipMessageBase
    {
        /// <summary>
        /// Every constructor chain reaches this one, so each instance has passed header validation.
        /// Bytes must be assigned before ValidateMessageHeader because the checks read it through
        /// PayloadLength.
        /// </summary>
        private DoipMessageBase(byte[] bytes)
        {
            Bytes = bytes;
            ValidateMessageHeader();
        }

        /// <summary>
        /// Copies length bytes starting at startIndex into a new array, so the message never shares
        /// the caller's buffer and all later offsets start at zero.
        /// </summary>
        protected DoipMessageBase(byte[] bytes, uint startIndex, uint length)
            : this(bytes.Skip((int)startIndex).Take((int)length).ToArray())
        {
        }

        /// <summary>
        /// Parsing path: header check first, then the payload type and minimum length check, then
        /// trimming.
        /// </summary>
        protected DoipMessageBase(byte[] bytes, PayloadType expectedType, uint expectedMinLength)
            : this(bytes)
        {
            ValidatePayload(expectedType, expectedMinLength);
            var messageLength = PayloadIndex + PayloadLength;
            // Drops anything after the declared payload. For example, a 20-byte buffer declaring a
            // 3-byte payload keeps 8 + 3 = 11 bytes, so Bytes and Length cover exactly one
            // message.
            Bytes = Bytes.Take((int)messageLength).ToArray();
        }

        /// <summary>
        /// An empty payload gives a header-only message of 8 bytes with payload length 0.
        /// </summary>
        protected DoipMessageBase(PayloadType payloadType)
            : this(payloadType, new List<byte>())
        {
        }

        protected DoipMessageBase(PayloadType payloadType, List<byte> payload)
            : this(CreateMessageBytes(payloadType, payload))
        {
        }

        public byte[] Bytes { get; private set; }

        public uint Length
        {
            get
            {
                return (uint)this.Bytes.Length;
            }
        }

        public PayloadType PayloadType
        {
            get
            {
                return (PayloadType)MessageToUint16(2);
            }
        }

        /// <summary>
        /// Keeps the high nibble of the first payload-type byte; for example, type bytes 0x40 0x01
        /// give 0x40.
        /// </summary>
        public byte PayloadCategory
        {
            get
            {
                return (byte)(Bytes[2] & 0xF0);
            }
        }

        public uint PayloadLength
        {
            get
            {
                return MessageToUint32(4);
            }
        }

        /// <summary>
        /// Returns a new array of PayloadLength bytes taken from index 8, so changing it does not
        /// alter the message.
        /// </summary>
        public byte[] GetPayload()
        {
            var serializedPayload = new byte[PayloadLength];
            Array.Copy(Bytes, PayloadIndex, serializedPayload, 0, PayloadLength);
            return serializedPayload;
        }

        /// <summary>
        /// Offsets are relative to the payload start. Reading past the end of Bytes throws instead
        /// of returning partial data.
        /// </summary>
        protected byte[] PayloadToByteArray(int startIndex, int length)
        {
            var serializedData = new byte[length];
            Array.Copy(Bytes, (PayloadIndex + startIndex), serializedData, 0, length);
            return serializedData;
        }

        protected byte PayloadToByte(int startIndex)
        {
            return Bytes[PayloadIndex + startIndex];
        }

        protected ushort PayloadToUint16(int startIndex)
        {
            return (ushort)BitConverterEx.ToUInt64BigEndian(Bytes, PayloadIndex + startIndex, 2);
        }

        protected uint PayloadToUint32(int startIndex)
        {
            return (uint)BitConverterEx.ToUInt64BigEndian(Bytes, PayloadIndex + startIndex, 4);
        }

        protected static IEnumerable<byte> ToBytes(ushort value)
        {
            return BitConverterEx.GetBytesMSBFirst(value, 2).ToList();
        }

        protected static IEnumerable<byte> ToBytes(uint value)
        {
            return BitConverterEx.GetBytesMSBFirst(value, 4).ToList();
        }

        /// <summary>
        /// Header fields sit at absolute offsets: payload type at 2 to 3, payload length at 4 to 7.
        /// </summary>
        private ushort MessageToUint16(int startIndex)
        {
            return (ushort)BitConverterEx.ToUInt64BigEndian(Bytes, startIndex, 2);
        }

        private uint MessageToUint32(int startIndex)
        {
            return (uint)BitConverterEx.ToUInt64BigEndian(Bytes, startIndex, 4);
        }

        /// <summary>
        /// Writes version, inverse, 2-byte type, then a 4-byte length taken from payload.Count,
        /// then the payload. A 7-byte payload therefore gives a 15-byte message whose length field
        /// always matches.
        /// </summary>
        private static byte[] CreateMessageBytes(PayloadType payloadType, List<byte> payload)
        {
            var doipVersion = GetDoipVersion(payloadType);

            var bytes = CreateGenericDoipHeader(doipVersion);
            AddPayloadType(bytes, payloadType);
            AddPayload(bytes, payload);
            return bytes.ToArray();
        }

        /// <summary>
        /// The three vehicle identification request types get DefaultVersion 0xFF, whose inverse is
        /// 0x00. Every other type gets CurrentVersion 0x02, whose inverse is 0xFD.
        /// </summary>
        private static byte GetDoipVersion(PayloadType payloadType)
        {
            return IsVehicleIdentificationRequest(payloadType) ? DefaultVersion : CurrentVersion;
        }

        private static bool IsVehicleIdentificationRequest(PayloadType payloadType)
        {
            return (payloadType == PayloadType.VehicleIdentificationRequest ||
                    payloadType == PayloadType.VehicleIdentificationRequestEid ||
                    payloadType == PayloadType.VehicleIdentificationRequestVin);
        }

        /// <summary>
        /// A null array, or one shorter than 8 bytes, fails before PayloadLength is read, because
        /// that read needs bytes 4 to 7. The declared length must then fit in the bytes after the
        /// header. Extra trailing bytes pass this check.
        /// </summary>
        private void ValidateMessageHeader()
        {
            Check.NotNull.Assert(Log, Bytes, "Message is null.");
            Check.Assert(Log, Bytes.Length >= PayloadIndex, "Message is too short. Min length: {0}. Found length; {1}.", PayloadIndex, Bytes.Length);

            var payloadLength = PayloadLength;
            Check.Assert(Log, payloadLength <= (Bytes.Length - PayloadIndex), "Message payload length field value {0} is greater than actual payload data length: {1}", payloadLength, Bytes.Length - PayloadIndex);
        }

        /// <summary>
        /// Returns false, rather than asserting, when the range lacks a full header or the full
        /// declared payload. For example, length 10 with a declared payload of 3 gives false, since
        /// 8 + 3 &gt; 10.
        /// </summary>
        internal static bool IsCompleteMessage(byte[] array, uint startIndex, uint length)
        {
            if (array == null)
            {
                return false;
            }

            if (length < PayloadIndex)
            {
                return false;
            }

            var payloadLength = (uint)BitConverterEx.ToUInt64BigEndian(array, (int)startIndex + 4, 4);
            if (PayloadIndex + payloadLength > length)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only a minimum length is enforced, so longer payloads pass. Derived getters detect
        /// optional trailing fields by checking PayloadLength.
        /// </summary>
        private void ValidatePayload(PayloadType expectedType, uint expectedMinLength)
        {
            var payloadType = this.PayloadType;
            Check.Assert(Log, payloadType == expectedType, "Wrong Payload type in data. Expected type: {0}. Found type: {1}", expectedType, payloadType);

            var payloadLength = PayloadLength;
            Check.Assert(Log, payloadLength >= expectedMinLength, "Wrong Payload length in data. Expected minimum length: {0}. Found length: {1}", expectedMinLength, payloadLength);
        }

        private static List<byte> CreateGenericDoipHeader(byte doipVersion)
        {
            return new List<byte>()
            {
                doipVersion,
                Inverse(doipVersion)
            };
        }

        /// <summary>
        /// For example, 0x02 gives 0xFD and 0xFF gives 0x00, matching the header's inverse-version
        /// byte.
        /// </summary>
        private static byte Inverse(byte data)
        {
            return (byte)(~data & 0xFF);
        }

        private static void AddPayload(List<byte> bytes, List<byte> payload)
        {
            bytes.AddRange(ToBytes((uint)payload.Count));
            bytes.AddRange(payload);
        }

        private static void AddPayloadType(List<byte> bytes, PayloadType payloadType)
        {
            bytes.AddRange(ToBytes((ushort)payloadType));
        }

        /// <summary>
        /// Produces one result-code byte followed by the message bytes, or only the code when
        /// message is null.
        /// </summary>
        protected static List<byte> AssembleDataBytes(DoIp_Result ackCode, byte[] message)
        {
            var data = new List<byte>
            {
                (byte)ackCode
            };
            if (message != null) { data.AddRange(message); }
            return data;
        }

        private static readonly DoubleLog Log = new DoubleLog(typeof(DoipMessageBase));

        public static byte DefaultVersion
        {
            get { return 0xFF; }
        }

        public static byte CurrentVersion
        {
            get { return 0x02; }
        }

        /// <summary>
        /// Byte index in the data where payload starts
        /// </summary>
        public const int PayloadIndex = 8;
    }
}
