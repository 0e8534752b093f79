/*
 * Generic header negative acknowledgement whose payload is one byte holding the NACK code. It is
 * either parsed with a one-byte minimum or built from a code.
 */
using System.Collections.Generic;

namespace Torronix.ApciPlus.DoIP.Iso13400.Messages
{
    internal class GenericDoipHeaderNegativeAck : DoipMessageBase
    {
        private const uint ThisPayloadMinLength = 1;

        public GenericDoipHeaderNegativeAck(byte[] data)
            : base(data, PayloadType.GenericDoipHeaderNegativeAck, ThisPayloadMinLength)
        {
        }

        public GenericDoipHeaderNegativeAck(GenericDoipHeaderNackCode nackCode)
            : base(PayloadType.GenericDoipHeaderNegativeAck, CreatePayload(nackCode))
        {
        }

        public GenericDoipHeaderNackCode NackCode
        {
            get
            {
                // Only the first payload byte is read. The value is cast without checking that it
                // is a defined code.
                return (GenericDoipHeaderNackCode)PayloadToByte(0);
            }
        }

        private static List<byte> CreatePayload(GenericDoipHeaderNackCode nackCode)
        {
            return new List<byte> { (byte)nackCode };
        }
    }
}
