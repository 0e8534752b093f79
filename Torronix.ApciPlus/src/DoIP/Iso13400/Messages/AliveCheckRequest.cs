/*
 * Alive check request with an empty payload. One constructor parses received bytes, which the base
 * checks against this payload type and a minimum payload length of 0; the other builds an outgoing
 * request with no payload.
 */
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    /// <summary>
    /// ISO 13400 Alive Check Request.
    /// </summary>
    internal class AliveCheckRequest : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 0;

        /// <summary>
        /// Initializes an instance from bytes received from the other end.
        /// </summary>
        /// <param name="data"> The bytes received from the other end. </param>
        public AliveCheckRequest(byte[] data)
            : base(data, PayloadType.AliveCheckRequest, ThisPayloadMinLength)
        {
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public AliveCheckRequest()
            : base(PayloadType.AliveCheckRequest)
        {
        }
    }
}
