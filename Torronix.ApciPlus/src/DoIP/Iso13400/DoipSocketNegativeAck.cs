/*
 * Builds a received-message object whose bytes are a locally made negative diagnostic acknowledge
 * for the given addresses and result code, with no echoed message appended.
 */
using Torronix.ApciPlus.DoIP.Iso13400.Messages;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class DoipSocketNegativeAck : DoipRcvMessageBase
    {
        public DoipSocketNegativeAck(ushort sa, ushort ta, DoIp_Result result)
            : base(CreateByteMessage(sa, ta, result))
        {
        }

        private static byte[] CreateByteMessage(ushort sa, ushort ta, DoIp_Result doIpResult)
        {
            DiagnosticMessageNegativeAck negativeAck = new DiagnosticMessageNegativeAck(sa, ta, doIpResult, null);
            return negativeAck.Bytes;
        }
    }
}
