/*
 * Encodes and decodes the I/O-control request and its reply. Each is laid out as the 10-byte
 * common header, then a 4-byte big-endian control number, then a variable data block. Both types
 * can be built from values for sending or from received bytes. Both recompute Length from their
 * data block in GetMessageBytes, so the header matches what follows it.
 */
using Torronix.ApciPlus.Utilities;
using System;
using System.Collections.Generic;

namespace Torronix.Vocom2Rp1210Client
{
    public class IoctlSend : Rp1210Message
    {
        /// <summary>
        /// Length is 14 plus the input size, so three input bytes give 17.
        /// </summary>
        public IoctlSend(int clientId, uint ioctlNumber, byte[] input)
                :base(14 + input.Length, clientId, Rp1210StreamCommand.Ioctl)
        {
            IoctlNumber = ioctlNumber;
            InputData = input;
        }

        /// <summary>
        /// This decoder reads from index 0 and sizes InputData from the whole array rather than
        /// from length. The array must therefore hold exactly this one message.
        /// </summary>
        public IoctlSend(int length, int clientId, Rp1210StreamCommand cmd, byte[] data)
            : base(length, clientId, cmd)
        {
            IoctlNumber =(uint) BitConverterEx.ToUInt64BigEndian(data, 10, 4);
            InputData = new byte[data.Length - 14];
            Array.Copy(data, 14, InputData, 0, data.Length - 14);
        }

        public uint IoctlNumber { get; private set; }

        public byte[] InputData { get; private set; }

        public override byte[] GetMessageBytes()
        {
            Length = 14 + InputData.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddBytesToListBigEndian(IoctlNumber, 4);
            data.AddRange(InputData);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Send:{2}, IoctlNumber={0}, InputData={1}",
                IoctlNumber, new FormattedArray<byte>("{0:X2}", InputData), base.ToString());
        }
    }

    public class IoctlReturn : Rp1210Message
    {
        public IoctlReturn(int clientId, uint ioctlNumber, byte[] output)
                :base(14 + output.Length, clientId, Rp1210StreamCommand.Ioctl)
        {
            IoctlNumber = ioctlNumber;
            OutputData = output;
        }

        public IoctlReturn(int length, int clientId, Rp1210StreamCommand cmd, byte[] data, int startIndex = 0)
            : base(length, clientId, cmd)
        {
            // Requires at least the 14 fixed bytes and a message that ends within data. With
            // length 20 and startIndex 4, the number comes from bytes 14 to 17 and the six output
            // bytes from 18 to 23.
            if (length < 14 || startIndex < 0 || length > data.Length - startIndex)
                throw new ArgumentOutOfRangeException(nameof(length));

            IoctlNumber = (uint)BitConverterEx.ToUInt64BigEndian(data, 10 + startIndex, 4);
            OutputData = new byte[length - 14];
            Array.Copy(data, 14 + startIndex, OutputData, 0, length - 14);
        }

        public uint IoctlNumber { get; private set; }

        public byte[] OutputData { get; private set; }

        public override byte[] GetMessageBytes()
        {
            Length = 14 + OutputData.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddBytesToListBigEndian(IoctlNumber, 4);
            data.AddRange(OutputData);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Receive:{2} IoctlNumber={0}, OutputData={1}]",
                IoctlNumber, new FormattedArray<byte>("{0:X2}", OutputData), base.ToString());
        }
    }
}
