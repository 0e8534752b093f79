/*
 * Parameters for ReadMemoryByAddress. RequestParams encodes an address and a size, preceded by a
 * format byte that gives each one's byte count. ConfirmParams copies the returned memory bytes
 * that follow the SI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.Communication.ApplicationLayerBase;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.ReadMemoryByAddress
{
    public class RequestParams : BaseRequestParams
    {
        /// <summary>
        /// A zero count, here and in noBytesInSize, means GetMessage works the count out from the
        /// value.
        /// </summary>
        private byte noBytesInAddress = 0;
        private byte noBytesInSize = 0;
        private ulong memoryAddress = 0;
        private ulong memorySize = 0;

        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>() { SI };
            // The worked-out count is used for this call only, so later calls follow any change
            // to Address or Size.
            byte addressBytes = noBytesInAddress != 0 ? noBytesInAddress : memoryAddress.GetMinNumOfBytes();
            byte sizeBytes = noBytesInSize != 0 ? noBytesInSize : memorySize.GetMinNumOfBytes();
            // Format byte: size count in the high nibble, address count in the low nibble, so 4
            // address bytes and 2 size bytes give 0x24. Only the low four bits of each count are
            // kept.
            message.Add((byte)(((sizeBytes & 0x0f) << 4) + (addressBytes & 0x0f)));
            message.AddBytesToListBigEndian(memoryAddress, addressBytes);
            message.AddBytesToListBigEndian(memorySize, sizeBytes);
            return message.ToArray();
        }

        public byte BytesInAddress { get { return noBytesInAddress; } set { noBytesInAddress = value; } }
        public byte BytesInSize { get { return noBytesInSize; } set { noBytesInSize = value; } }
        public ulong Address { get { return memoryAddress; } set { memoryAddress = value; } }
        public ulong Size { get { return memorySize; } set { memorySize = value; } }
    }

    public class ConfirmParams : BaseConfirmParams
    {
        /// <summary>
        /// Everything after the first byte is the data record. length counts the SI byte, so length
        /// 5 yields four data bytes.
        /// </summary>
        public ConfirmParams(AI ai, byte[] messageData, int length)
            : base(ai, (byte)ServiceIdentifier.ReadMemoryByAddress + 0x40, ApplicationLayerBase.Result.Positive, null)
        {
            DataRecord = new byte[length - 1];
            Array.Copy(messageData, 1, DataRecord, 0, length - 1);
        }

        public byte[] DataRecord { get; set; }
    }
}
