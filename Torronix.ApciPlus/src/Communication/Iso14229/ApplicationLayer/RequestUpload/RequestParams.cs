/*
 * Encodes an upload request in the same layout as a download request: identifier, data format
 * byte, packed width byte, then address and size, here held as signed longs.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestUpload
{
    public class RequestParams : BaseRequestParams
    {
        private byte noBytesInAddress;
        private byte noBytesInSize;
        private long targetAddress;
        private long targetSize;
        private byte dataFormatIdentifier;


        public byte BytesInAddress
        {
            get { return noBytesInAddress; }
            set { noBytesInAddress = value; }
        }

        public byte BytesInSize
        {
            get { return noBytesInSize; }
            set { noBytesInSize = value; }
        }

        public long Address
        {
            get { return targetAddress; }
            set { targetAddress = value; }
        }

        public long Size
        {
            get { return targetSize; }
            set { targetSize = value; }
        }

        public byte DataFormatIdentifyer
        {
            get { return dataFormatIdentifier; }
            set { dataFormatIdentifier = value; }
        }

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>() { SI, this.DataFormatIdentifyer };
            // Example: BytesInSize 2 and BytesInAddress 4 give 0x20 + 0x04 = 0x24. Keep
            // BytesInSize within 0 to 15 so it fits the high nibble.
            byte AddressAndLengthFormatIdentifier = (byte)((this.BytesInSize << 4) + (0x0f & this.BytesInAddress));
            message.Add(AddressAndLengthFormatIdentifier);
            // The cast to ulong keeps the two's-complement bits, so a negative Address or Size is
            // written as a large unsigned value; for example, -1 becomes all ones.
            BitConverterEx.AddBytesToListBigEndian(message, (ulong)(this.Address), this.BytesInAddress);
            BitConverterEx.AddBytesToListBigEndian(message, (ulong)(this.Size), this.BytesInSize);
            return message.ToArray();
        }
    }

}
