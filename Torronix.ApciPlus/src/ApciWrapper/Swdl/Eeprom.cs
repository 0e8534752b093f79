/*
 * Holds up to 128 EEPROM areas and lets a caller patch them inside an Intel HEX dataset in place.
 * Areas are registered with AddArea. ParseDataset2FromIntelHex remembers the text buffer, loads
 * every area the image covers and marks those areas as dataset 2. PatchParameter writes parameter
 * bytes into such an area while keeping its two trailing XOR bytes current.
 * WriteDataset2ToIntelHex then rewrites the data characters and record checksums of that same
 * buffer from the areas, so this order of calls is required.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Utilities;
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class Eeprom
    {
        /// <summary>
        /// Area type given to areas loaded by ParseDataset2FromIntelHex; PatchParameter accepts no
        /// other type.
        /// </summary>
        public const int EEPROM_AREA_TYPE_DST2 = 2;

        /// <summary>
        /// Indexed by a nibble value from 0 to 15 to get the character written into the image.
        /// </summary>
        private static readonly byte[] HexCharacters = { 0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };

        private EepromArea[] Areas;
        private byte NoOfAreas;
        /// <summary>
        /// Buffer and start index remembered by ParseDataset2FromIntelHex; WriteDataset2ToIntelHex
        /// overwrites characters in this same array.
        /// </summary>
        private byte[] m_DataSet2Location;
        private int m_DataSet2Index;

        public Eeprom()
        {
            NoOfAreas = 0;
            m_DataSet2Location = null;
            m_DataSet2Index = 0;
            Areas = new EepromArea[128];
        }

        /// <summary>
        /// Fails once 128 areas exist, or when the area spans fewer than three addresses. Otherwise
        /// the new area takes the next free slot.
        /// </summary>
        public ApciDef.ReturnCode AddArea(byte uchArea, ushort usStartAddress, ushort usEndAddress)
        {
            if (NoOfAreas > 127)
            {
                return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
            }
            NoOfAreas++;
            ApciDef.ReturnCode uchRet;
            Areas[NoOfAreas - 1] = new EepromArea(out uchRet,uchArea, usStartAddress, usEndAddress);
            if (uchRet != ApciDef.ReturnCode.ERROR_OK)
            {
                NoOfAreas--;
                Areas[NoOfAreas] = null;
                return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
            }
            return ApciDef.ReturnCode.APCIDLL_RESULT_OK;
        }

        public ApciDef.ReturnCode ParseDataset2FromIntelHex(byte[] data, int startIndex)
        {
            m_DataSet2Location = data;
            m_DataSet2Index = startIndex;

            return ParseIntelHexLines(data, startIndex, EEPROM_AREA_TYPE_DST2);
        }

        /// <summary>
        /// Finds the first area whose number matches the parameter's area number and writes the
        /// bytes at the parameter address, cut to 16 bits. Fails with ERROR_INVALID_AREA_NUMBER
        /// when no area matches or when that area was not loaded as dataset 2.
        /// </summary>
        public ApciDef.ReturnCode PatchParameter(ApciDb.DescrambledParameterStruct pParameterStruct, byte[] uchTempArray, ushort sTempInDataLength)
        {
            byte uchSearchIndex;

            for (uchSearchIndex = 0; (uchSearchIndex < NoOfAreas) && ((Areas[uchSearchIndex] == null) || (Areas[uchSearchIndex].AreaNumber != ((ApciDb.ParameterStruct)pParameterStruct).bAreaNumber)); uchSearchIndex++)
                ;
            if ((uchSearchIndex >= NoOfAreas) || (Areas[uchSearchIndex].AreaType != EEPROM_AREA_TYPE_DST2))
            {
                return ApciDef.ReturnCode.ERROR_INVALID_AREA_NUMBER;
            }

            return Areas[uchSearchIndex].WriteData((ushort)pParameterStruct.lAddress, uchTempArray, sTempInDataLength);
        }

        public void WriteDataset2ToIntelHex()
        {
            WriteDatasetToIntelHex(m_DataSet2Location, m_DataSet2Index);
        }

        /// <summary>
        /// Walks the text from startIndex record by record until the 01 record. In each data
        /// record, every byte lying in an area is replaced with the area's value and the others are
        /// kept, then the record checksum is recomputed. Records 02 and 04 set the base added to
        /// record addresses, as in IntelHex, start address records 03 and 05 are skipped, and any
        /// other record type is treated as data.
        /// </summary>
        private void WriteDatasetToIntelHex(byte[] data, int startIndex)
        {
            int searchIndex = startIndex;

            uint currentPage = 0;
            while (true)
            {
                // Advances to the next record start. The record type sits 7 characters after the
                // colon, past two count and four address characters.
                for (; data[searchIndex] != ':' && data[searchIndex] != '[' && data[searchIndex] != '\0'; searchIndex++) ;
                var recordType = data.ToLatin1String(searchIndex + 7, 2);
                if (recordType.Equals("01")) // EOF
                {
                    break;
                }
                else if (recordType.Equals("02")) // StartOfPage
                {
                    currentPage = uint.Parse(data.ToLatin1String(searchIndex + 9, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    currentPage <<= 4;
                    // Steps past the colon so the next scan finds the following record.
                    searchIndex++;
                }
                else if (recordType.Equals("04")) // StartOfPage32
                {
                    currentPage = uint.Parse(data.ToLatin1String(searchIndex + 9, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    currentPage <<= 16;
                    searchIndex++;
                }
                else if (recordType.Equals("03") || recordType.Equals("05")) // StartAddress
                {
                    // Start address records carry no data and are left as they are.
                    searchIndex++;
                }
                else
                {
                    // Skips the colon; the count and address follow.
                    searchIndex++;
                    var byteCount = byte.Parse(data.ToLatin1String(searchIndex, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    var eepromAddress = uint.Parse(data.ToLatin1String(searchIndex + 2, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                    byte temp = 0;
                    byte controlSumRead = 0;
                    // Sums the four header bytes (count, two address bytes, type) into the
                    // checksum and leaves searchIndex on the first data character.
                    for (var j = 0; j < 4;j++)
                    {
                        temp = byte.Parse(data.ToLatin1String(searchIndex, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                        controlSumRead += temp;
                        searchIndex += 2;
                    }
                    for (var i = 0; i < byteCount; i++)
                    {
                        byte dataByte = 0;
                        // The full address of page plus offset is matched against the areas;
                        // addresses above 16 bits lie in no area.
                        var fullAddress = eepromAddress + i + currentPage;
                        var returnValue = (fullAddress <= 0xFFFF) ? ReadDataByte((ushort)fullAddress, out dataByte) : ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                        if (returnValue==ApciDef.ReturnCode.ERROR_OK)
                        {
                            data[searchIndex] = HexCharacters[dataByte >> 4];
                            data[searchIndex + 1] = HexCharacters[dataByte & 0xf];
                            controlSumRead += dataByte;
                        }
                        else
                        {
                            // The byte lies in no area, so the existing byte stays and only enters
                            // the checksum.
                            temp = byte.Parse(data.ToLatin1String(searchIndex, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                            controlSumRead += temp;
                        }
                        searchIndex += 2;
                    }
                    // The checksum is the two's complement of the byte sum. Example: header 02 01
                    // 00 00 with data 12 34 sums to 0x49, so B7 is written.
                    data[searchIndex] = HexCharacters[(byte)(0x100 - controlSumRead) >> 4];
                    data[searchIndex + 1] = HexCharacters[0x100 - controlSumRead & 0xf];
                    searchIndex += 2;
                }
            }
        }

        /// <summary>
        /// Returns the byte from the first area containing the address. ERROR_ADD_AREA_FAIL here
        /// only means that no area holds the address.
        /// </summary>
        private ApciDef.ReturnCode ReadDataByte(ushort usAddress, out byte data)
        {
            for (var uchSearchIndex = 0; uchSearchIndex < NoOfAreas; uchSearchIndex++)
            {
                if ((Areas[uchSearchIndex] != null) && (Areas[uchSearchIndex].StartAddress <= usAddress) && (Areas[uchSearchIndex].EndAddress >= usAddress))
                {
                    data = Areas[uchSearchIndex].AreaData[usAddress - Areas[uchSearchIndex].StartAddress];
                    return ApciDef.ReturnCode.ERROR_OK;
                }
            }
            {
                data = 0;
                return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
            }
        }

        /// <summary>
        /// Parses newline-separated lines from puchPos, taking the first token of each line, and
        /// collects bytes that fall in a registered area into per-area buffers. The buffers are
        /// copied into the areas only when the EOF record is reached. Without an EOF record, or
        /// after a parse result other than 0, 3 or 4, it returns ERROR_ADD_AREA_FAIL and no area
        /// changes. Text after the last newline is not read.
        /// </summary>
        private ApciDef.ReturnCode ParseIntelHexLines(byte[] data, int puchPos, byte uchAreaType)
        {
            // One buffer per area slot, created on the first byte for that area. Bytes the image
            // does not supply stay 0 and are copied as 0.
            byte[][] m_TempArea = new byte[128][];
            IntelHex IntelHex = new IntelHex();
            var delimiters = new char[] { ' ', ',', '\t', '\r', '\0' };
            ApciDef.ReturnCode rValue = ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;

            //Abort if EOF or 0 is already found!
            if (puchPos == -1) return rValue;

            int from = puchPos;
            int to = Array.IndexOf(data, (byte)'\n', from);
            while (to != -1)
            {
                //Empty line
                if (from == to) { from = to + 1; to = Array.IndexOf(data, (byte)'\n', from); continue; }
                var line = new byte[to - from];
                Array.Copy(data, from, line, 0, to - from);
                var words = line.ToLatin1String().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                if (!words.Any())
                {
                    from = to + 1;
                    to = Array.IndexOf(data, (byte)'\n', from);
                    continue;
                }

                IntelHex.PutIntelhexLine(words[0]);
                byte ret;
                //Extract data to be programmed into EEPROM
                do
                {
                    uint ulAddress;
                    byte uchData;
                    ret = IntelHex.GetDataArray(out ulAddress, out uchData);
                    if (ret == 0)
                    {
                        int areaIndex;
                        // Finds the first area whose inclusive range holds the address; bytes
                        // outside every area are dropped.
                        for (areaIndex = 0; (areaIndex < NoOfAreas) && ((Areas[areaIndex].StartAddress > ulAddress) || (Areas[areaIndex].EndAddress < ulAddress)); areaIndex++)
                            ;
                        if (areaIndex < NoOfAreas)
                        {
                            if (Areas[areaIndex] == null) return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                            var area = Areas[areaIndex];
                            if (m_TempArea[areaIndex] == null)
                            {
                                int blockSize = area.EndAddress - area.StartAddress + 1;
                                m_TempArea[areaIndex] = new byte[blockSize];
                            }
                            m_TempArea[areaIndex][ulAddress - area.StartAddress] = uchData;
                        }
                    }
                } while (ret == 0);
                if (ret == 4) // End of file
                {
                    for (int i = 0; i < NoOfAreas; i++)
                    {
                        if (m_TempArea[i] != null)
                        {
                            // Only areas that received at least one byte are overwritten and
                            // typed. The others keep their data and type, so PatchParameter still
                            // rejects them.
                            Areas[i].AreaType = uchAreaType;
                            var length = (ushort)(Areas[i].EndAddress - Areas[i].StartAddress + 1);
                            rValue = Areas[i].WriteRawData(m_TempArea[i], length);
                            if (rValue != ApciDef.ReturnCode.ERROR_OK)
                            {
                                break;
                            }
                        }
                    }
                    rValue = ApciDef.ReturnCode.ERROR_OK;
                    break;
                }
                else if (ret != 3)
                {
                    //Intelhex file parsing failed
                    rValue = ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                    break;
                }
                from = to + 1;
                to = Array.IndexOf(data, (byte)'\n', from);
            }
            return rValue;
        }

        /// <summary>
        /// Copy of one area's bytes. The last two bytes are XOR parity bytes, which single-byte
        /// writes keep current.
        /// </summary>
        private class EepromArea
        {
            public byte AreaNumber { get; private set; }
            public ushort StartAddress { get; private set; }
            public ushort EndAddress { get; private set; }
            public byte AreaType { get; set; }
            internal byte[] AreaData { get; private set; }

            public EepromArea(out ApciDef.ReturnCode uchRet, byte uchArea, ushort usStartAddress, ushort usEndAddress)
            {
                // Needs at least three addresses: two for the parity bytes and at least one
                // writable byte.
                if ((usEndAddress - usStartAddress) < 2)
                {
                    uchRet = ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                    return;
                }
                AreaNumber = uchArea;
                StartAddress = usStartAddress;
                EndAddress = usEndAddress;
                AreaData = new byte[EndAddress - StartAddress + 1];
                if (AreaData == null)
                {
                    uchRet = ApciDef.ReturnCode.ERROR_MALLOC_AREA_FAILED;
                    return;
                }
                uchRet = ApciDef.ReturnCode.ERROR_OK;
            }

            /// <summary>
            /// Writes one byte within StartAddress..EndAddress-2 and updates a parity byte by
            /// XORing out the old value and XORing in the new one. The parity therefore stays the
            /// XOR of its bytes if it was before. Odd addresses use the last byte of the area and
            /// even addresses the byte before it. Example: in area 0x100-0x10F, writing 0xAA over
            /// 0x11 at 0x104 XORs 0xBB into offset 14.
            /// </summary>
            private ApciDef.ReturnCode WriteData(ushort usAddress, byte uchSingleByte)
            {
                if ((usAddress < StartAddress) || (usAddress > (EndAddress - 2)))
                {
                    return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                }

                var estimate = EndAddress - StartAddress;
                if ((usAddress % 2) == 0)
                {
                    estimate--;
                }
                byte data = AreaData[estimate];
                data ^= AreaData[usAddress - StartAddress];
                data ^= uchSingleByte;
                AreaData[estimate] = data;
                AreaData[usAddress - StartAddress] = uchSingleByte;
                return ApciDef.ReturnCode.ERROR_OK;
            }

            public ApciDef.ReturnCode WriteData(ushort usAddress, byte[] puchData, ushort usDataLength)
            {
                // The whole range is checked first, so the byte-wise writes below cannot fail
                // partway.
                if ((usDataLength < 1) || (usAddress < StartAddress) || ((usAddress + usDataLength - 1) > (EndAddress - 2)))
                {
                    return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                }

                for (var i = 0; i < usDataLength; i++)
                {
                    var result = WriteData((ushort)(usAddress + i), puchData[i]);
                    if (result != ApciDef.ReturnCode.ERROR_OK)
                    {
                        return result;
                    }
                }
                return ApciDef.ReturnCode.ERROR_OK;
            }

            /// <summary>
            /// Replaces the whole area as given, parity bytes included; the length must equal the
            /// area size.
            /// </summary>
            public ApciDef.ReturnCode WriteRawData(byte[] puchData, ushort usDataLength)
            {
                if ((usDataLength != (EndAddress - StartAddress + 1)) || (puchData == null))
                {
                    return ApciDef.ReturnCode.ERROR_ADD_AREA_FAIL;
                }
                Array.Copy(puchData, AreaData, usDataLength);
                return ApciDef.ReturnCode.ERROR_OK;
            }
        }
    }
}
