/*
 * Negative acknowledge for a diagnostic message. The payload holds the source and target
 * addresses, a one-byte negative acknowledge code at offset 4 and, optionally, part of the refused
 * message. The 5-byte minimum checked on parsing covers the addresses and the code.
 * DoipSocketNegativeAck builds one of these with no message and passes its bytes on as a received
 * message.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Negative Diagnostic Message Acknowledge.
    /// </summary>
    internal class DiagnosticMessageNegativeAck : DiagnosticMessageBase
    {
        private const uint ThisPayloadMinLength = 5;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DiagnosticMessageNegativeAck(byte[] data)
            : base(data, PayloadType.DiagnosticMessageNegativeAck, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="sourceAddress"> Tester address of the sending Ethernet-DoIP node. </param>
        /// <param name="targetAddress"> The Ethernet-DoIP node address the message is targeted to (either a logical address or a functional address). </param>
        /// <param name="nackCode"> Ethernet-DoIP negative acknowledge code describing the type of negative acknowledge. </param>
        /// <param name="message"> Message that contained the negative acknowledgement; max. 256 bytes. </param>
        public DiagnosticMessageNegativeAck(ushort sourceAddress, ushort targetAddress, DoIp_Result nackCode, byte[] message = null)
            : base(PayloadType.DiagnosticMessageNegativeAck, sourceAddress, targetAddress, AssembleDataBytes(nackCode, message))
        {
        }

        /// <summary>
        /// Ethernet-DoIP negative acknowledge code describing the type of negative acknowledge.
        /// </summary>
        public DoIp_Result NackCode
        {
            // Only the single byte at offset 4 is read and cast to DoIp_Result, so any message
            // bytes that follow play no part in the code.
            get { return (DoIp_Result)PayloadToByte(4); }
        }
    }
}
