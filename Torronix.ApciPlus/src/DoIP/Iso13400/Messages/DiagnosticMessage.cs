/*
 * Diagnostic message carrying user data between two addresses. The base writes and reads the
 * source and target addresses in payload bytes 0 to 3, and UserData returns everything after them.
 * The 5-byte minimum checked on parsing means a received message holds at least one user data
 * byte.
 */
using System.Collections.Generic;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Diagnostic Message.
    /// </summary>
    internal class DiagnosticMessage : DiagnosticMessageBase
    {
        private const uint ThisPayloadMinLength = 5; // From ISO 13400

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DiagnosticMessage(byte[] data)
            : base(data, PayloadType.DiagnosticMessage, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="sourceAddress"> Tester address of the sending Ethernet-DoIP node. </param>
        /// <param name="targetAddress"> The Ethernet-DoIP node address the message is targeted to (either a logical address or a functional address). </param>
        /// <param name="userData"> User data (i.e. the diagnostic service) that will populate the ‘diagnostic message’ data element defined in the ISO 14229 series. </param>
        public DiagnosticMessage(ushort sourceAddress, ushort targetAddress, IEnumerable<byte> userData)
            : base(PayloadType.DiagnosticMessage, sourceAddress, targetAddress, userData)
        {
        }

        /// <summary>
        /// User data (i.e. the diagnostic service) that will populate the ‘diagnostic message’ data element defined in the ISO 14229 series.
        /// </summary>
        public byte[] UserData
        {
            // Example: a 7-byte payload gives 7 - 2 - 2 = 3 user data bytes, taken from offsets 4
            // to 6.
            get { return PayloadToByteArray(4, (int)PayloadLength - 2 - 2); }
        }
    }
}
