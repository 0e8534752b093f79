/*
 * Encodes a download request: identifier, data format byte, a format byte packing both field
 * widths, then the address and the size, each appended through BitConverterEx with its own byte
 * width.
 */
using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestDownload
{
    public class RequestParams : BaseRequestParams
    {
        private byte noBytesInAddress;
        private byte noBytesInSize;
        private ulong targetAddress;
        private ulong targetSize;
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

        public ulong Address
        {
            get { return targetAddress; }
            set { targetAddress = value; }
        }

        public ulong Size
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
            // Size width goes in the high nibble and address width in the low one; for example
            // BytesInSize 4 and BytesInAddress 3 give 0x40 + 0x03 = 0x43. Only the address width
            // is masked to four bits.
            byte AddressAndLengthFormatIdentifier = (byte)((this.BytesInSize << 4) + (0x0f & this.BytesInAddress));
            message.Add(AddressAndLengthFormatIdentifier);
            // Address precedes size, and the widths passed here must match those packed into the
            // format byte.
            BitConverterEx.AddBytesToListBigEndian(message, this.Address, this.BytesInAddress);
            BitConverterEx.AddBytesToListBigEndian(message, this.Size, this.BytesInSize);
            return message.ToArray();
        }
    }

}
