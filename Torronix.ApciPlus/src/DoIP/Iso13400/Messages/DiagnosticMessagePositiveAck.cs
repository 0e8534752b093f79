/*
 * Positive acknowledge for a diagnostic message. The payload holds the source and target
 * addresses, a one-byte acknowledge code at offset 4 and, optionally, part of the acknowledged
 * message, all put together by AssembleDataBytes. A parsed message must have at least those 5
 * bytes.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Positive Diagnostic Message Acknowledge.
    /// </summary>
    internal class DiagnosticMessagePositiveAck : DiagnosticMessageBase
    {
        private const uint ThisPayloadMinLength = 5;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DiagnosticMessagePositiveAck(byte[] data)
            : base(data, PayloadType.DiagnosticMessagePositiveAck, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="sourceAddress"> Tester address of the sending Ethernet-DoIP node. </param>
        /// <param name="targetAddress"> The Ethernet-DoIP node address the message is targeted to (either a logical address or a functional address). </param>
        /// <param name="ackCode"> Ethernet-DoIP acknowledge code describing the type of acknowledge. </param>
        /// <param name="message"> Message that contained the positive acknowledgement; max. 256 bytes. </param>
        public DiagnosticMessagePositiveAck(ushort sourceAddress, ushort targetAddress, DoIp_Result ackCode, byte[] message = null)
            : base(
                PayloadType.DiagnosticMessagePositiveAck, sourceAddress, targetAddress, AssembleDataBytes(ackCode, message))
        {
        }

        /// <summary>
        /// Ethernet-DoIP acknowledge code describing the type of acknowledge.
        /// </summary>
        public DoIp_Result AckCode
        {
            // The code is the single payload byte at offset 4 cast to DoIp_Result, so AckCode
            // never reads the optional message bytes that follow it.
            get { return (DoIp_Result)PayloadToByte(4); }
        }
    }
}
