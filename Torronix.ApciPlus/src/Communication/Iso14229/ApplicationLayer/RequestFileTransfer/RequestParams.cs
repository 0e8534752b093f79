using Torronix.ApciPlus.Communication.ApplicationLayerBase;
using System.Collections.Generic;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer.RequestFileTransfer
{
    public class RequestParams : BaseRequestParams
    {
        public byte ModeOfOperation
        {
            get;
            set;
        }

        public byte[] FilePathAndName
        {
            get;
            set;
        }

        public byte DataFormatIdentifier
        {
            get;
            set;
        }

        public byte FileSizeParameterLength
        {
            get;
            set;
        }

        public ulong FileSizeUnCompressed
        {
            get;
            set;
        }

        public ulong FileSizeCompressed
        {
            get;
            set;
        }

        /// <summary>
        /// Frame layout: identifier, mode, path length (2 bytes, big-endian), path, data format
        /// identifier, size width, then the uncompressed size and the compressed size, each
        /// FileSizeParameterLength bytes wide. The delete-file and read-directory modes end the frame
        /// after the path.
        /// </summary>
        public override byte[] GetMessage(byte SI)
        {
            List<byte> message = new List<byte>() { SI, this.ModeOfOperation };
            // FilePathAndName must not be null. A length over 65535 is cut to its low 16 bits, so
            // the length field no longer matches the path.
            ushort FilePathAndNameLength = (ushort)this.FilePathAndName.Length;
            // data parameter filePathAndName length
            message.Add((byte)(FilePathAndNameLength >> 8));
            message.Add((byte)(FilePathAndNameLength & 0x00ff));
            // data parameter filePathAndName
            message.AddRange(this.FilePathAndName);
            // delete file (0x02) and read directory (0x05) carry only the path
            if (this.ModeOfOperation == 0x02 || this.ModeOfOperation == 0x05)
            {
                return message.ToArray();
            }
            // data parameter dataFormatIdentifier
            message.Add(this.DataFormatIdentifier);
            // data parameter fileSizeParameterLength
            message.Add(this.FileSizeParameterLength);
            // data parameter fileUnCompressedSize
            BitConverterEx.AddBytesToListBigEndian(message, this.FileSizeUnCompressed, this.FileSizeParameterLength);
            // data parameter fileCompressedSize
            BitConverterEx.AddBytesToListBigEndian(message, this.FileSizeCompressed, this.FileSizeParameterLength);

            return message.ToArray();
        }
    }
}
