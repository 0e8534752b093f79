/*
 * Reads an Intel HEX record one data byte per call. PutIntelhexLine loads a line. GetDataArray
 * then returns 0 with the next byte and its absolute address, 3 when a new line is needed, or 4 at
 * the EOF record. Extended address records (02 segment, 04 linear) set an offset that applies to
 * all later data records until the next such record.
 */
using System.Globalization;
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class IntelHex
    {
        /// <summary>
        /// Example: an 04 record with 0001 gives 0x10000, as does an 02 record with 1000. A data
        /// record at 2000 then yields address 0x12000.
        /// </summary>
        private uint ulOffset;
        private uint ulAddress;
        private string szTempLine;
        /// <summary>
        /// Next character to read; byte.MaxValue means the current line is used up or none was
        /// loaded.
        /// </summary>
        private byte uchPos;
        private byte uchEnd;

        public IntelHex()
        {
            ulOffset = 0;
            uchPos = byte.MaxValue;
        }

        public void PutIntelhexLine(string pszIntelhexLine)
        {
            szTempLine = pszIntelhexLine;
            uchPos = 0;
            // Last index at which a data byte may start. For :03000000AABBCC plus two checksum
            // characters (17 characters) it is 14, so the bytes at 9, 11 and 13 are read.
            uchEnd = (byte)(szTempLine.Length - 3);  // minus Checksum
        }

        public byte GetDataArray(out uint ulInAddress, out byte uchInData)
        {
            ulInAddress = 0;
            uchInData = 0;

            // Position 0 means a fresh line, and its record type in characters 7 and 8 is examined
            // only once.
            if (uchPos == 0)
            {
                if (szTempLine.Substring(7).StartsWith("02"))
                {
                    var szOffset = szTempLine.Substring(9, 4);
                    ulOffset = uint.Parse(szOffset, NumberStyles.AllowHexSpecifier);
                    ulOffset *= 16;
                    uchPos = 255;
                    return 3;	// New line to read
                }
                else if (szTempLine.Substring(7).StartsWith("04"))
                {
                    var szOffset = szTempLine.Substring(9, 4);
                    ulOffset = uint.Parse(szOffset, NumberStyles.AllowHexSpecifier);
                    ulOffset <<= 16;
                    uchPos = byte.MaxValue;
                    return 3;	// New line to read
                }
                else if (szTempLine.Substring(7).StartsWith("00"))
                {
                    var szAddress = szTempLine.Substring(3, 4);
                    ulAddress = uint.Parse(szAddress, NumberStyles.AllowHexSpecifier);
                    ulAddress += ulOffset;
                    uchPos = 9;
                }
                else if (szTempLine.Substring(7).StartsWith("01"))
                {
                    uchPos = byte.MaxValue;
                    return 4;	// End of file
                }
                else
                {
                    uchPos = byte.MaxValue;
                    return 3;	// New line to read
                }
            }
            if (uchPos == byte.MaxValue)
            {
                return 3;	// New line to read
            }
            if (uchPos > uchEnd)
            {
                uchPos = byte.MaxValue;
                return 3;	// New line to read
            }
            uchInData = byte.Parse(szTempLine.Substring(uchPos, 2), NumberStyles.AllowHexSpecifier);
            ulInAddress = ulAddress;
            ulAddress++;
            uchPos += 2;
            return 0;  // Characters in data buffer
        }
    }
}
