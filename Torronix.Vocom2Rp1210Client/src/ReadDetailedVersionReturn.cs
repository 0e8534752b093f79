/*
 * Carries the firmware version text returned by the adapter, which is the 10-byte header followed
 * by the text encoded one byte per character in ISO-8859-1. The decoder turns the bytes after the
 * header back into a string. GetMessageBytes re-encodes FwVersion and sets Length from the encoded
 * size.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torronix.Vocom2Rp1210Client
{
    public class ReadDetailedVersionReturn : Rp1210Message
    {
        public ReadDetailedVersionReturn(int clientId, string fwVersion)
            : base(CalcLength(fwVersion), clientId, Rp1210StreamCommand.ReadDetailedVersion)
        {
            FwVersion = fwVersion;
        }

        public ReadDetailedVersionReturn(int length, int clientId, Rp1210StreamCommand command, byte[] data, int startIndex = 0)
            : base(length, clientId, command)
        {
            // The text length is length minus 10, so a header-only reply of length 10 gives an
            // empty FwVersion.
            if (length < 10 || startIndex < 0 || length > data.Length - startIndex)
                throw new ArgumentOutOfRangeException(nameof(length));

            // Decoded as ISO-8859-1, matching GetMessageBytes; the text
            // therefore keeps its byte count across a round trip.
            FwVersion = Encoding.GetEncoding("iso-8859-1").GetString(data, 10 + startIndex, length - 10);
        }

        public string FwVersion { get; private set; }

        public override byte[] GetMessageBytes()
        {
            var fw_messageData = Encoding.GetEncoding("iso-8859-1").GetBytes(FwVersion);
            Length = 10 + fw_messageData.Length;
            var data = new List<byte>();

            AddBaseBytes(data);
            data.AddRange(fw_messageData);

            if (Length != data.Count) throw new Exception("Mismatch in Length! Why???");

            return data.ToArray();
        }

        public override string ToString()
        {
            return string.Format("Receive:{1}, FwVersion={0}]",
                FwVersion, base.ToString());
        }
    }
}
