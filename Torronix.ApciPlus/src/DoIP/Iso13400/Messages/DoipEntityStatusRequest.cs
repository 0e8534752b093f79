/*
 * DoIP entity status request with an empty payload. One constructor parses received bytes, which
 * the base checks against this payload type and a minimum length of 0; the other builds an
 * outgoing request.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Doip Entity Status Request.
    /// </summary>
    internal class DoipEntityStatusRequest : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 0;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public DoipEntityStatusRequest(byte[] data)
            : base(data, PayloadType.DoIPEntityStatusRequest, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public DoipEntityStatusRequest()
            : base(PayloadType.DoIPEntityStatusRequest)
        {
        }
    }
}
