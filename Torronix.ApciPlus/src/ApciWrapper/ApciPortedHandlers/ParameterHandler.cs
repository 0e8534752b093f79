/*
 * Converts control-unit parameters between physical values (doubles, or strings) and the raw bytes
 * stored in the unit, and moves those bytes over the bus. On the read path, ReadParameter
 * validates the request and consults the per-unit cache. It then calls RetrieveParameter, which
 * logs in according to the area number, fetches memory in packets of up to 15 bytes, and hands the
 * bytes back for decoding. On the write path, the request is validated and LoginEcu picks the
 * memory type and chunk size; for memory type 3 the old value is read first, WriteData sends the
 * new bytes in chunks, and UpdateChecksum XOR-patches the stored checksum. The only shared state
 * is the static MyCache, which InitCache must create before any read and Dispose releases.
 */
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Communication;
    using Utilities;

    internal static class ParameterHandler
    {
        /// <summary>
        /// One cache shared by every call and every unit number. It stays null until InitCache
        /// runs, and ReadParameter uses it without a null check, so InitCache must run before any
        /// read.
        /// </summary>
        private static Cache.ParameterCache MyCache;

        public static void Dispose()
        {
            // Does nothing when InitCache never ran.
            MyCache?.Dispose();
        }

        /// <summary>
        /// Encodes a whole parameter (single value, curve or map) by encoding each element with the
        /// scalar overload and joining the bytes. The element count is CalculateDataLength /
        /// bDataSize, so value must hold at least that many entries. For example, format 4 with
        /// bDataSize 2 and 3×4 axes gives 24 bytes from 12 values. A length of zero gives an empty
        /// array.
        /// </summary>
        public static byte[] GetArrayFromValue(ApciDb.DescrambledParameterStruct parameterStruct, double[] value)
        {
            ushort dataLength = CalculateDataLength(parameterStruct);
            int Counter = 0;
            var dataBuffer = new List<byte>();
            // index counts bytes and Counter counts elements; each step moves index by bDataSize
            // and Counter by one.
            for (int index = 0; index < dataLength; index += parameterStruct.bDataSize, Counter++)
            {                
                byte[] tempBuffer = GetArrayFromValue(parameterStruct, value[Counter]);
                dataBuffer.AddRange(tempBuffer);
            }

            return dataBuffer.ToArray();
        }

        /// <summary>
        /// Scalar encoder and the inverse of GetValueFromArray: undo the inversion, subtract
        /// fOffset, divide by fResolution, subtract fPreOffset, round, then lay out the bytes.
        /// Example: value 20 with fOffset -40, fResolution 0.5, fPreOffset 0, unsigned and size 1
        /// gives (20 + 40) / 0.5 = 120, stored as 0x78. Writers rely on validation having rejected
        /// an fResolution of 0.
        /// </summary>
        public static byte[] GetArrayFromValue(ApciDb.DescrambledParameterStruct ParameterStruct, double value)
        {
            uint hValue = 0;
            double dValue = value;

            // A zero is left as zero so the inversion never divides by zero.
            if (ParameterStruct.uchInvert == 1 && dValue != 0)
            {
                dValue = 1 / dValue;
            }
            dValue = dValue - ParameterStruct.fOffset;
            dValue = dValue / ParameterStruct.fResolution;
            dValue -= ParameterStruct.fPreOffset;

            // uchSigned 2 selects IEEE single precision. Only size 4 can hold it, so any other
            // size encodes as 0.
            if (ParameterStruct.uchSigned == 2)
            {
                if (ParameterStruct.bDataSize == 4)
                {
                    // Reinterprets the float's bits as a uint so the shared byte layout below can
                    // emit them.
                    byte[] tInt = BitConverter.GetBytes((float)dValue);
                    hValue = BitConverter.ToUInt32(tInt, 0);
                }
                else
                {
                    hValue = 0;
                }
            }
            else
            {
                // Rounds to the nearest integer with ties going to the even one, applied to the
                // magnitude so negatives mirror positives. 2.5 truncates to 2, 2.5 % 2 = 0.5 and 2
                // is even, so Floor gives 2. For 3.5, 3 is odd, so Floor(4.0) gives 4. For 6.7,
                // Floor(7.2) gives 7.
                double rounded;
                if (dValue > 0.0)
                {
                    rounded = Math.Truncate(dValue);
                    // For magnitudes of 1 or more, d % Truncate(d) is the fractional part. Below 1
                    // the truncated part is 0, the remainder is NaN and the test fails, so 0.5
                    // takes the else branch and becomes 1.
                    if ((dValue % rounded) == 0.5 && ((uint)rounded & 1) == 0)
                    {
                        dValue = Math.Floor(dValue);
                    }
                    else
                    {
                        dValue = Math.Floor(dValue + 0.5);
                    }
                }
                else
                {
                    // Negative values: flip the sign, round the magnitude, flip back, so -2.5
                    // becomes 2 and then -2.
                    dValue *= -1;
                    rounded = Math.Truncate(dValue);
                    if ((dValue % rounded) == 0.5 && ((uint)rounded & 1) == 0)
                    {
                        dValue = Math.Floor(dValue);
                    }
                    else
                    {
                        dValue = Math.Floor(dValue + 0.5);
                    }
                    dValue *= -1;
                }

                // Signed values are cast through the sized signed type so the two's-complement
                // sign bits fill the uint. For example, -2 with size 1 gives 0xFFFFFFFE, and the
                // layout below keeps only the low byte 0xFE.
                if (ParameterStruct.uchSigned == 1)
                {
                    switch (ParameterStruct.bDataSize)
                    {
                        case 1:
                            hValue = (uint)((sbyte)dValue);
                            break;
                        case 2:
                            hValue = (uint)((short)dValue);
                            break;
                        case 4:
                            hValue = (uint)((int)dValue);
                            break;
                    }
                }
                else
                {
                    hValue = (uint)dValue;
                }
            }
            
            var buffer = new List<byte>();
            // Bytes are built least significant first. A size other than 1, 2 or 4 yields an empty
            // array; validation only lets numeric parameters through with those three sizes.
            switch (ParameterStruct.bDataSize)
            {
                case 1:
                    buffer.Add((byte)(hValue & 0xFF));
                    break;
                case 2:
                    buffer.Add((byte)(hValue & 0xFF));
                    buffer.Add((byte)((hValue & 0xFF00) >> 8));
                    break;
                case 4:
                    buffer.Add((byte)(hValue & 0xFF));
                    buffer.Add((byte)((hValue & 0xFF00) >> 8));
                    buffer.Add((byte)((hValue & 0xFF0000) >> 16));
                    buffer.Add((byte)((hValue & 0xFF000000) >> 24));
                    break;
            }
            // uchByteOrder 0 keeps the least significant byte first, and any other value reverses
            // the bytes. 0x1234 at size 2 becomes 34 12 or 12 34.
            if (ParameterStruct.uchByteOrder != 0)
            {
                buffer.Reverse();
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Decoder: builds the raw uint from the bytes in the parameter's byte order, reads it as
        /// signed, float or unsigned, then computes (raw + fPreOffset) * fResolution + fOffset and
        /// optionally inverts. puchDataArray must hold at least bDataSize bytes.
        /// </summary>
        private static void GetValueFromArray(ApciDb.DescrambledParameterStruct parameterStruct, byte[] puchDataArray, out double pdValue)
        {
            pdValue = 0;
            uint uiRawValue = 0;

            // Swap High/Low Byte if necessary (Endianess)
            if (parameterStruct.uchByteOrder == 0)
            {
                // Order 0 walks from the last byte down to the first, shifting after each. [0x34,
                // 0x12] gives 0x12, shifted to 0x1200, plus 0x34 = 0x1234.
                for (int bytesCounter = parameterStruct.bDataSize - 1; bytesCounter > 0; bytesCounter--)
                {
                    uiRawValue += puchDataArray[bytesCounter];
                    uiRawValue <<= 8;
                }
                uiRawValue += puchDataArray[0];
            }
            else
            {
                // Any other order treats the first byte as most significant, so [0x12, 0x34] also
                // gives 0x1234.
                for (int bytesCounter = 0; bytesCounter < parameterStruct.bDataSize - 1; bytesCounter++)
                {
                    uiRawValue += puchDataArray[bytesCounter];
                    uiRawValue <<= 8;
                }
                uiRawValue += puchDataArray[parameterStruct.bDataSize - 1];
            }

            // Convert Raw Value into physical value
            if (parameterStruct.uchSigned == 1)
            {
                // The narrowing casts sign-extend, so raw 0xFFFE at size 2 becomes -2. A signed
                // size other than 1, 2 or 4 leaves the value at 0.
                switch (parameterStruct.bDataSize)
                {
                    case 1:
                        sbyte sTemp = (sbyte)uiRawValue;
                        pdValue = sTemp;
                        break;
                    case 2:
                        short shTemp = (short)uiRawValue;
                        pdValue = shTemp;
                        break;
                    case 4:
                        int iTemp = (int)uiRawValue;
                        pdValue = iTemp;
                        break;
                }
            }
            else if (parameterStruct.uchSigned == 2)
            {
                // Reinterprets the raw bits as a single. Only size 4 fills all four bytes; smaller
                // sizes leave the upper bytes zero.
                byte[] iTemp = BitConverter.GetBytes(uiRawValue);
                pdValue = BitConverter.ToSingle(iTemp, 0);
            }
            else
            {
                pdValue = uiRawValue;
            }

            // Calculate real value
            pdValue += parameterStruct.fPreOffset;
            // Example: raw 120 with fPreOffset 0, fResolution 0.5 and fOffset -40 gives 120 * 0.5
            // - 40 = 20.
            pdValue *= parameterStruct.fResolution;
            pdValue += parameterStruct.fOffset;

            // Inversion comes after scaling here, mirroring the encoder, which inverts before
            // scaling. A zero result stays zero.
            if (parameterStruct.uchInvert == 1 && pdValue != 0)
            {
                pdValue = 1 / pdValue;
            }
        }

        #region Data Length

        /// <summary>
        /// Byte count of a parameter, taken from its format. Formats 0 and 1 use bDataSize alone;
        /// 2, 3 and 5 multiply by the X-axis count; 6 by the Y-axis count; 4 by both. For example,
        /// format 4 with size 2, X 8 and Y 4 gives 64. Unknown formats give 0, so every loop driven
        /// by this length sends nothing. The ushort cast wraps results above 65535.
        /// </summary>
        internal static ushort CalculateDataLength(ApciDb.ParameterStruct pStruct)
        {
            switch (pStruct.bFormat)
            {
                case 0:
                case 1:
                    return pStruct.bDataSize;
                case 2:
                case 3:
                case 5:
                    return (ushort)(pStruct.bDataSize * pStruct.sXAxisNumberOfData);
                case 6:
                    return (ushort)(pStruct.bDataSize * pStruct.sYAxisNumberOfData);
                case 4:
                    return (ushort)(pStruct.bDataSize * pStruct.sXAxisNumberOfData * pStruct.sYAxisNumberOfData);
                default:
                    return 0;
            }
        }
        #endregion

        #region Descramble and Validate

        /// <summary>
        /// Chooses numeric handling (a double[] result, formats 0 and 2–6) or string handling (a
        /// StringBuilder, format 1), along with the matching authorization flags.
        /// </summary>
        public enum NumOrStr
        {
            Numeric = 0,
            String = 1
        }

        public enum RwAccess
        {
            Read = 0,
            Write = 1
        }

        /// <summary>
        /// Descrambles a new struct and then validates it. The out struct is assigned even when a
        /// check fails, so callers must test the return code before using it.
        /// </summary>
        internal static ApciDef.ReturnCode DescrambleAndValidate(ApciDb.ParameterStruct scrambled, out ApciDb.DescrambledParameterStruct descrambled, NumOrStr numOrStr, RwAccess access)
        {
            descrambled = new ApciDb.DescrambledParameterStruct(scrambled);
            if (!ApciDb.DescrambledParameterStruct.DescrambleParameterStruct(descrambled, true))
            {
                return ApciDef.ReturnCode.RTN_INVALID_PARAMETER;
            }

            ApciDef.ReturnCode rc = ValidateParameterStruct(descrambled, numOrStr, access);
            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return rc;
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails sets the code. The order
        /// is: the global flag for this kind and direction, the edit level, the level range 1–7,
        /// the per-level permission, the format for this kind, then numeric size and resolution.
        /// </summary>
        private static ApciDef.ReturnCode ValidateParameterStruct(ApciDb.DescrambledParameterStruct parameterStruct, NumOrStr numOrStr, RwAccess access)
        {
            bool isAuthorizationValid;

            if (numOrStr == NumOrStr.Numeric)
            {
                isAuthorizationValid = access == RwAccess.Read
                    ? Authorization.ENABLE_READ_NUMERIC_PARAMETER
                    : Authorization.ENABLE_WRITE_NUMERIC_PARAMETER;
            }
            else
            {
                isAuthorizationValid = access == RwAccess.Read
                    ? Authorization.ENABLE_READ_STRING_PARAMETER
                    : Authorization.ENABLE_WRITE_STRING_PARAMETER;
            }

            if (!isAuthorizationValid)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            List<int> editLevelList;
            // Reads accept edit levels 0 and 1, and writes accept 1 and 2. Level 1 is therefore
            // readable and writable, 0 read-only and 2 write-only.
            if (access == RwAccess.Read)
            {
                editLevelList = new List<int>();
                editLevelList.Add(0);
                editLevelList.Add(1);
            }
            else
            {
                editLevelList = new List<int>();
                editLevelList.Add(1);
                editLevelList.Add(2);
            }
            if (!editLevelList.Contains(parameterStruct.bEditLevel))
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // The range is checked before the per-level authorization calls, so those calls only
            // ever see 1 to 7.
            if (parameterStruct.bLevel < 1 || parameterStruct.bLevel > 7)
            {
                return ApciDef.ReturnCode.RTN_INVALID_LEVEL;
            }

            bool isValidParameterAccess;
            if (access == RwAccess.Read)
            {
                isValidParameterAccess = Authorization.ENABLE_READ_PARAMETER(parameterStruct.bLevel);
            }
            else
            {
                isValidParameterAccess = Authorization.ENABLE_WRITE_PARAMETER(parameterStruct.bLevel);
            }

            if (!isValidParameterAccess)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // The numeric formats 0 and 2–6 and the string format 1 match the cases
            // CalculateDataLength sizes.
            byte[] _numericValidParameterFormat = { 0x00, 0x02, 0x03, 0x04, 0x05, 0x06 };
            byte[] _stringValidParameterFormat = { 0x01 };

            if (!(numOrStr == NumOrStr.Numeric ? _numericValidParameterFormat : _stringValidParameterFormat).Contains(parameterStruct.bFormat))
            {
                return ApciDef.ReturnCode.RTN_INVALID_PARAMETER_FORMAT;
            }

            if (numOrStr == NumOrStr.Numeric)
            {
                // Only these sizes can be laid out by GetArrayFromValue and GetValueFromArray.
                if (parameterStruct.bDataSize != 1 && parameterStruct.bDataSize != 2 && parameterStruct.bDataSize != 4)
                {
                    return ApciDef.ReturnCode.RTN_INVALID_PARAMETER;
                }
                
                // GetArrayFromValue divides by fResolution. Reads may still have zero, since
                // decoding only multiplies by it.
                if (access == RwAccess.Write && parameterStruct.fResolution == 0.0)
                {
                    return ApciDef.ReturnCode.RTN_INVALID_PARAMETER;
                }
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        #endregion

        #region Update Checksum

        /// <summary>
        /// Keeps the two-byte checksum at lChecksumAddress in step with a write without reading the
        /// whole area. Each data byte's old value is XORed out and its new value XORed in, into
        /// checksum byte 0 for even addresses and byte 1 for odd ones. oldValue must be the bytes
        /// that were in memory before the write, and newValue the bytes written; both must be at
        /// least CalculateDataLength long.
        /// </summary>
        private static ApciDef.ReturnCode UpdateChecksum(
            Port MyPort,
            Login MyLogin,
            Log MyLog,
            byte[] oldValue,
            byte[] newValue,
            ApciDef.ComProps localComStruct,
            ApciDb.DescrambledParameterStruct parameterStruct,
            ApciDef.Fingerprint fingerPrint)
        {
            // The checksum is handled as a 2-byte string-format parameter with identity scaling.
            // It uses the same unit, byte order and area as the parameter, so it goes through the
            // same login and chunking.
            var checkSumParameterStruct = new ApciDb.DescrambledParameterStruct(new ApciDb.ParameterStructBuffer
            {
                uchMIDNumber = parameterStruct.uchMIDNumber,
                uchInvert = 0,
                fPreOffset = 0,
                fResolution = 1,
                fOffset = 0,
                uchByteOrder = parameterStruct.uchByteOrder,
                lAddress = parameterStruct.lChecksumAddress,
                szParameterCode = "",
                szSWPartNumber = ""
            });
            checkSumParameterStruct.bFormat = 1;
            checkSumParameterStruct.bDataSize = 2;
            checkSumParameterStruct.bAreaNumber = parameterStruct.bAreaNumber;

            // Starts empty because the read appends to it. After a successful read it holds
            // exactly two chars, which the indexing below needs.
            StringBuilder oldCheckSum = new StringBuilder(3);
            ApciDef.ReturnCode rc = ReadStringParameterInternal(MyPort, MyLogin, MyLog, checkSumParameterStruct, ref localComStruct, oldCheckSum);
            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return rc;
            }

            ushort dataLength = CalculateDataLength(parameterStruct);
            for (int i = 0; i < dataLength; i++)
            {
                // Example: a 3-byte parameter at 0x101. Offset 0 is address 0x101 (odd) and goes
                // to index 1; 0x102 (even) goes to 0; 0x103 (odd) goes to 1.
                int index = (parameterStruct.lAddress + i) % 2 == 0 ? 0 : 1;
                oldCheckSum[index] ^= (char)oldValue[i];
                oldCheckSum[index] ^= (char)newValue[i];
            }

            // isExternalCall is false on this path, so the checksum write skips validation, the
            // old-value read and any further UpdateChecksum call.
            rc = WriteStringParameterInternal(MyPort, MyLogin, MyLog, checkSumParameterStruct, ref localComStruct, oldCheckSum, fingerPrint);
            return rc;
        }

        /// <summary>
        /// Internal read with isExternalCall false, so it skips validation and the cache. It passes
        /// a new empty fingerprint and discards the timestamp.
        /// </summary>
        private static ApciDef.ReturnCode ReadStringParameterInternal(Port MyPort, Login MyLogin, Log MyLog, ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, StringBuilder sValue)
        {
            var fingerPrintStruct = new ApciDef.Fingerprint();
            return ReadParameter(MyPort, MyLogin, MyLog, NumOrStr.String, param, ref comStruct, sValue, out uint timeS, fingerPrintStruct, false);
        }
        #endregion

        #region LOGIN    

        /// <summary>
        /// Picks the memory type and write chunk size from the area number, then logs in for
        /// writing. Area 0xFF uses memory type 4 with the read/write password and no fingerprints.
        /// Area 0xFE returns RTN_EEPROM_UNKNOWN_MEMORY_TYPE without any login. Every other area
        /// uses type 3 with 12-byte chunks and passes both fingerprints.
        /// </summary>
        private static ApciDef.ReturnCode LoginEcu(Login MyLogin, ApciDb.DescrambledParameterStruct parameterStruct, ApciDef.ComProps localComStruct, ApciDef.Fingerprint newFingerPrint, ApciDef.Fingerprint oldFingerPrint, out byte memoryType, out byte maxMessageLength)
        {
            memoryType = 0x00;
            maxMessageLength = 0x00;

            if (parameterStruct.bAreaNumber == 0xFF)
            {
                memoryType = 0x04;
                // An 11-byte chunk pairs with the 3-byte-address request form in WriteData, so 9 +
                // 11 and 8 + 12 both make 20-byte requests.
                maxMessageLength = parameterStruct.lAddress <= 0xFFFF ? (byte)0x0C : (byte)0x0B;
                return MyLogin.LoginECU(parameterStruct.uchMIDNumber, memoryType, parameterStruct.bAreaNumber, parameterStruct.uchPWReadWriteHighByte, parameterStruct.uchPWReadWriteLowByte, localComStruct, null, null);
            }

            if (parameterStruct.bAreaNumber == 0xFE)
            {
                return ApciDef.ReturnCode.RTN_EEPROM_UNKNOWN_MEMORY_TYPE;
            }

            memoryType = 0x03;
            maxMessageLength = 0x0C;
            return MyLogin.LoginECU(parameterStruct.uchMIDNumber, memoryType, parameterStruct.bAreaNumber, parameterStruct.uchPWReadWriteHighByte, parameterStruct.uchPWReadWriteLowByte, localComStruct, newFingerPrint, oldFingerPrint);
        }
        
        /// <summary>
        /// Sends data from lAddress onward in chunks of up to maxMessageLength, each waiting for
        /// its own acknowledgement. It stops at the first failure, so earlier chunks stay written.
        /// The total comes from CalculateDataLength, not data.Length, so data must hold at least
        /// that many bytes or Array.Copy throws.
        /// </summary>
        private static ApciDef.ReturnCode WriteData(Port MyPort, Log MyLog, byte memoryType, byte maxMessageLength, byte[] data, ApciDef.ComProps localComStruct, ApciDb.DescrambledParameterStruct parameterStruct)
        {
            ushort dataLength = CalculateDataLength(parameterStruct);
            MailboxFilter[] RcvFilter;
            J1587SendMessage WriteMessage;

            // Example: 30 bytes with a chunk size of 12 are sent as 12, 12 and 6 bytes at offsets
            // 0, 12 and 24.
            for (int index = 0; index < dataLength; index += maxMessageLength)
            {
                byte currentMessageLength;
                if (index + maxMessageLength <= dataLength)
                {
                    currentMessageLength = maxMessageLength;
                }
                else
                {
                    currentMessageLength = (byte)(dataLength - index);
                }

                long address = parameterStruct.lAddress + index;

                WriteMessage = null;
                byte overlapping = 0;
                switch (memoryType)
                {
                    // Memory type 3 always uses the 16-bit address form, and address bits above
                    // 0xFFFF are dropped. Byte 3 holds the number of bytes that follow it (4
                    // header bytes plus the payload).
                    case 3:
                        byte[] tempDataBuffer3 = new byte[8 + currentMessageLength];
                        tempDataBuffer3[0] = 0xAC;
                        tempDataBuffer3[1] = 0xFE;
                        tempDataBuffer3[2] = parameterStruct.uchMIDNumber;
                        tempDataBuffer3[3] = (byte)(4 + currentMessageLength);
                        tempDataBuffer3[4] = 0x3B;
                        tempDataBuffer3[5] = currentMessageLength;
                        tempDataBuffer3[6] = (byte)((address & 0xFF00) >> 8);
                        tempDataBuffer3[7] = (byte)(address & 0xFF);

                        Array.Copy(data, index, tempDataBuffer3, 8, currentMessageLength);
                        WriteMessage = new J1587SendMessage(tempDataBuffer3, 1);
                        break;
                    case 4:
                        // A chunk that starts at or below 0xFFFF but would end above it is cut at
                        // 0xFFFF, so no request straddles the 16-bit limit. The chunk size then
                        // drops to 11 for the remaining chunks, which all start above 0xFFFF.
                        if (address <= 0xFFFF && address + currentMessageLength - 1 > 0xFFFF)
                        {
                            overlapping = (byte)(address + currentMessageLength - 1 - 0xFFFF);
                            currentMessageLength -= overlapping;
                            maxMessageLength = 0x0B;
                        }

                        // Chunks that lie entirely within 16 bits use the short form. Higher
                        // chunks carry three address bytes and a header one byte longer.
                        if (address + currentMessageLength - 1 <= 0xFFFF)
                        {
                            byte[] tempDataBuffer4 = new byte[8 + currentMessageLength];
                            tempDataBuffer4[0] = 0xAC;
                            tempDataBuffer4[1] = 0xFE;
                            tempDataBuffer4[2] = parameterStruct.uchMIDNumber;
                            tempDataBuffer4[3] = (byte)(4 + currentMessageLength);
                            tempDataBuffer4[4] = 0x42;
                            tempDataBuffer4[5] = currentMessageLength;
                            tempDataBuffer4[6] = (byte)((address & 0xFF00) >> 8);
                            tempDataBuffer4[7] = (byte)(address & 0xFF);

                            Array.Copy(data, index, tempDataBuffer4, 8, currentMessageLength);
                            WriteMessage = new J1587SendMessage(tempDataBuffer4, 1);
                        }
                        else
                        {
                            byte[] tempDataBuffer4 = new byte[9 + currentMessageLength];
                            tempDataBuffer4[0] = 0xAC;
                            tempDataBuffer4[1] = 0xFE;
                            tempDataBuffer4[2] = parameterStruct.uchMIDNumber;
                            tempDataBuffer4[3] = (byte)(5 + currentMessageLength);
                            tempDataBuffer4[4] = 0x4C;
                            tempDataBuffer4[5] = currentMessageLength;
                            tempDataBuffer4[6] = (byte)((address & 0xFF0000) >> 16);
                            tempDataBuffer4[7] = (byte)((address & 0xFF00) >> 8);
                            tempDataBuffer4[8] = (byte)(address & 0xFF);

                            Array.Copy(data, index, tempDataBuffer4, 9, currentMessageLength);
                            WriteMessage = new J1587SendMessage(tempDataBuffer4, 1);
                        }
                        break;
                }

                // Retries only on no response or a reply checksum error, for up to numberOfRetries
                // tries; the callers have already added one to that count. Any other code ends the
                // loop at once.
                ApciDef.ReturnCode rc = ApciDef.ReturnCode.RTN_SENDMSG_H_NO_RESPONSE;
                byte i = localComStruct.numberOfRetries;
                J1587ReceiveMessage RcvMessage = null;
                RcvFilter = new MailboxFilter[2];
                // The port accepts only replies from this unit of two types: 0x09, which is
                // treated as acknowledged, and 0xE2, which is reported as a wrong password.
                RcvFilter[0] = new MailboxFilter(parameterStruct.uchMIDNumber, 0xfe, 0xac, 0x09, 9999);
                RcvFilter[1] = new MailboxFilter(parameterStruct.uchMIDNumber, 0xfe, 0xac, 0xe2, 9999);

                while (((rc == ApciDef.ReturnCode.RTN_SENDMSG_H_NO_RESPONSE) || (rc == ApciDef.ReturnCode.RTN_SENDMSG_H_CHECKSUM_ERROR)) && (i > 0))
                {
                    rc = MyPort.SendReceive(WriteMessage, localComStruct.sendTimeout, RcvFilter, 2, localComStruct.receiveTimeout, out RcvMessage);
                    i--;
                }
                
                if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return rc;
                }

                // Byte 4 of the reply holds its type. Any type other than the two filtered ones is
                // logged with its value and ends the write.
                var tempWriteReply = RcvMessage.Message[4];
                if (tempWriteReply == 0xE2)
                {
                    return ApciDef.ReturnCode.RTN_WRONG_PASSWORD;
                }
                else if (tempWriteReply != 0x09)
                {
                    MyLog.InsertUnexpectedError("M2008 C0001", (uint)RcvMessage.Message[4]);
                    return ApciDef.ReturnCode.RTN_UNIT_COMM;
                }

                // Moves index back so that adding the new maxMessageLength at the top of the loop
                // advances by exactly the bytes sent. Example: at address 0xFFFA a 12-byte chunk
                // would end at 0x10005, so the overlap is 6 and 6 bytes are sent. maxMessageLength
                // becomes 11, index moves by -11 + 6 + 11, and the next chunk starts at 0x10000.
                if (overlapping != 0)
                {
                    index = index - maxMessageLength + currentMessageLength;
                }
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }
        #endregion

        #region Read

        /// <summary>
        /// Main read path. External calls are validated and, when the unit's cache is on, may be
        /// served from the cache or used to fill it; internal calls take the given struct as is and
        /// bypass both. Bytes are collected in a 16384-byte buffer, then decoded into resultValue:
        /// one double per element for numeric reads, or chars appended to a StringBuilder for
        /// strings. pulTime is the first reply's timestamp, or 0 on a cache hit.
        /// </summary>
        internal static ApciDef.ReturnCode ReadParameter(Port MyPort, Login MyLogin, Log MyLog, NumOrStr readType, ApciDb.ParameterStruct pParameterStruct,
                                                ref ApciDef.ComProps pInComStruct, object resultValue, out uint pulTime, ApciDef.Fingerprint pFingerPrintStruct,
                                                bool isExternalCall)
        {
            pulTime = 0;

            if (MyPort == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            // Internal callers already pass DescrambledParameterStruct instances; only external
            // requests go through DescrambleAndValidate.
            ApciDb.DescrambledParameterStruct descrambledStruct = new ApciDb.DescrambledParameterStruct(pParameterStruct);
            if (isExternalCall)
            {
                ApciDef.ReturnCode rc = DescrambleAndValidate(pParameterStruct, out descrambledStruct, readType, RwAccess.Read);
                if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return rc;
                }
            }

            bool isMidCached = MyCache.IsCacheOn(descrambledStruct.uchMIDNumber);            
            bool dataIsFound = false;

            byte[] buffer = new byte[16384];
            ushort maximumLength = 0;
            // The cache may return the data itself, or no data but a larger length to fetch so it
            // can be filled ahead. A length of zero falls back to the parameter's own size.
            if (isExternalCall && isMidCached)
            {
                dataIsFound = MyCache.GetDataAndOrLength(descrambledStruct, out maximumLength, buffer);
            }

            ushort dataLength = CalculateDataLength(descrambledStruct);
            if (maximumLength == 0)
            {
                maximumLength = dataLength;
            }

            if (!dataIsFound)
            {                
                bool isRetry = true;
                // At most two attempts are made. If reading the enlarged range fails with a wrong
                // password, the read is repeated with only the parameter's own bytes; any other
                // failure, or a wrong password at the plain length, is returned. For example, a
                // cache length of 64 for a 4-byte parameter is retried as a 4-byte read.
                while (isRetry)
                {
                    ApciDef.ReturnCode rc = RetrieveParameter(MyPort, MyLogin, MyLog, descrambledStruct, pInComStruct, maximumLength, buffer, out pulTime, pFingerPrintStruct);
                    if (rc == ApciDef.ReturnCode.RTN_SUCCESS)
                    {
                        isRetry = false;
                    }
                    else if (rc == ApciDef.ReturnCode.RTN_WRONG_PASSWORD && maximumLength > dataLength)
                    {
                        maximumLength = dataLength;
                    }
                    else
                    {
                        return rc;
                    }
                }

                // Stores everything actually fetched, which is maximumLength bytes and may be more
                // than the parameter.
                if (isExternalCall && isMidCached)
                {
                    MyCache.AddData(descrambledStruct, maximumLength, buffer);
                }
            }

            // Only the first dataLength bytes are decoded, even when more were fetched for the
            // cache.
            if (readType == NumOrStr.Numeric)
            {
                ushort j = 0;
                ushort bytesCounter = 0;
                while (bytesCounter < dataLength)
                {
                    // The element count is dataLength / bDataSize, and resultValue must be a
                    // double[] at least that long. For example, 8 bytes at size 2 give four
                    // values.
                    byte[] dataBuffer = new byte[descrambledStruct.bDataSize];
                    Array.Copy(buffer, bytesCounter, dataBuffer, 0, descrambledStruct.bDataSize);
                    double pdValue;
                    GetValueFromArray(descrambledStruct, dataBuffer, out pdValue);
                    double[] dValue = (double[])resultValue;
                    dValue[j] = pdValue;
                    j++;
                    bytesCounter += descrambledStruct.bDataSize;
                }
            }
            else
            {
                // Each byte becomes one char in the range 0–255. The builder is appended to and
                // never cleared, so callers pass an empty one.
                for (int j = 0; j < dataLength; j++)
                {
                    StringBuilder sBuilder = (StringBuilder)resultValue;
                    sBuilder.Append((char)buffer[j]);
                }
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        /// <summary>
        /// Logs in for reading, then fetches usDataLength bytes from lAddress into puchBuffer in
        /// packets of up to 15 bytes. Area 0xFF uses memory type 4 with the read/write password;
        /// 0xFE uses type 9 with the read password; other areas use type 2 with the read password
        /// and the fingerprint. A failing packet returns at once, and bytes already copied remain
        /// in puchBuffer.
        /// </summary>
        internal static ApciDef.ReturnCode RetrieveParameter(Port MyPort, Login MyLogin, Log MyLog, ApciDb.DescrambledParameterStruct pParameterStruct, ApciDef.ComProps pComStruct, ushort usDataLength, byte[] puchBuffer, out uint pulTime, ApciDef.Fingerprint pFingerPrintStruct)
        {
            MailboxFilter[] RcvFilter = null;

            ApciDef.ReturnCode rc;
            pulTime = 0x00;

            ApciDef.ComProps localComStruct = pComStruct;
            // A count of 0xFF is left unchanged so the byte cannot wrap to 0 during the login.
            if (localComStruct.numberOfRetries != 0xFF)
            {
                localComStruct.numberOfRetries++;
            }

            byte memoryType;
            if (pParameterStruct.bAreaNumber == 0xFF)
            {
                memoryType = 0x04;
                rc = MyLogin.LoginECU(pParameterStruct.uchMIDNumber, memoryType, pParameterStruct.bAreaNumber, pParameterStruct.uchPWReadWriteHighByte, pParameterStruct.uchPWReadWriteLowByte, localComStruct, null, null);
            }
            else if (pParameterStruct.bAreaNumber == 0xFE)
            {
                memoryType = 0x09;
                rc = MyLogin.LoginECU(pParameterStruct.uchMIDNumber, memoryType, pParameterStruct.bAreaNumber, pParameterStruct.uchPWReadHighByte, pParameterStruct.uchPWReadLowByte, localComStruct, null, null);
            }
            else
            {
                memoryType = 0x02;
                rc = MyLogin.LoginECU(pParameterStruct.uchMIDNumber, memoryType, pParameterStruct.bAreaNumber, pParameterStruct.uchPWReadHighByte, pParameterStruct.uchPWReadLowByte, localComStruct, null, pFingerPrintStruct);
            }

            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                pulTime = 0x00;
                return rc;
            }

            // Slot 0 catches an 0xE2 reply, reported as a wrong password. Slot 1 is reset for each
            // packet to the success reply type of the request form in use.
            RcvFilter = new MailboxFilter[2];
            RcvFilter[0] = new MailboxFilter(pParameterStruct.uchMIDNumber, 0xFE, 0xAC, 0xE2, 9999);
            RcvFilter[1] = new MailboxFilter(0, 0, 0, 0, 0);

            byte overlapping = 0;
            byte[] sendBuffer = null;

            // Example: 40 bytes are fetched as packets of 15, 15 and 10 at offsets 0, 15 and 30.
            // The buffer offset i always equals the address offset.
            for (ushort i = 0; i < usDataLength; i += 0x0F)
            {
                byte packetLength;
                if (i + 0x0F <= usDataLength)
                {
                    packetLength = 0x0F;
                }
                else
                {
                    packetLength = (byte)(usDataLength - i);
                }

                int address = pParameterStruct.lAddress + i;

                switch (memoryType)
                {
                    // Memory type 2 always uses the short form with a 16-bit address.
                    case 02:
                        overlapping = 0x00;

                        RcvFilter[1] = new MailboxFilter(pParameterStruct.uchMIDNumber, 0xFE, 0xAC, 0xE8, 9999);
                        sendBuffer = new byte[8];
                        sendBuffer[0] = 0xAC;
                        sendBuffer[1] = 0xFE;
                        sendBuffer[2] = pParameterStruct.uchMIDNumber;
                        sendBuffer[3] = 0x04;
                        sendBuffer[4] = 0x3A;
                        sendBuffer[5] = packetLength;
                        sendBuffer[6] = (byte)((address & 0xFF00) >> 8);
                        sendBuffer[7] = (byte)(address & 0xFF);
                        break;
                    case 04:
                        // Splits at 0xFFFF the same way WriteData does. Example: at address 0xFFF8
                        // a 15-byte packet would end at 0x10006, so the overlap is 7 and the
                        // packet is cut to 8 bytes ending at 0xFFFF.
                        if (address <= 0xFFFF && address + packetLength - 1 > 0xFFFF)
                        {
                            overlapping = (byte)(address + packetLength - 1 - 0xFFFF);
                            packetLength -= overlapping;
                        }
                        else
                        {
                            overlapping = 0x00;
                        }

                        if (address + packetLength - 1 <= 0xFFFF)
                        {
                            RcvFilter[1] = new MailboxFilter(pParameterStruct.uchMIDNumber, 0xFE, 0xAC, 0xDB, 9999);
                            sendBuffer = new byte[8];
                            sendBuffer[0] = 0xAC;
                            sendBuffer[1] = 0xFE;
                            sendBuffer[2] = pParameterStruct.uchMIDNumber;
                            sendBuffer[3] = 0x04;
                            sendBuffer[4] = 0x41;
                            sendBuffer[5] = packetLength;
                            sendBuffer[6] = (byte)((address & 0xFF00) >> 8);
                            sendBuffer[7] = (byte)(address & 0xFF);
                        }
                        else
                        {
                            RcvFilter[1] = new MailboxFilter(pParameterStruct.uchMIDNumber, 0xFE, 0xAC, 0xEB, 9999);
                            sendBuffer = new byte[9];
                            sendBuffer[0] = 0xAC;
                            sendBuffer[1] = 0xFE;
                            sendBuffer[2] = pParameterStruct.uchMIDNumber;
                            sendBuffer[3] = 0x05;
                            sendBuffer[4] = 0x4B;
                            sendBuffer[5] = packetLength;
                            sendBuffer[6] = (byte)((address & 0xFF0000) >> 16);
                            sendBuffer[7] = (byte)((address & 0xFF00) >> 8);
                            sendBuffer[8] = (byte)(address & 0xFF);
                        }
                        break;
                    // Memory type 9 always uses the 3-byte address form.
                    case 09:
                        overlapping = 0x00;

                        RcvFilter[1] = new MailboxFilter(pParameterStruct.uchMIDNumber, 0xFE, 0xAC, 0xEB, 9999);
                        sendBuffer = new byte[9];
                        sendBuffer[0] = 0xAC;
                        sendBuffer[1] = 0xFE;
                        sendBuffer[2] = pParameterStruct.uchMIDNumber;
                        sendBuffer[3] = 0x05;
                        sendBuffer[4] = 0x4B;
                        sendBuffer[5] = packetLength;
                        sendBuffer[6] = (byte)((address & 0xFF0000) >> 16);
                        sendBuffer[7] = (byte)((address & 0xFF00) >> 8);
                        sendBuffer[8] = (byte)(address & 0xFF);
                        break;
                }
                J1587SendMessage sendMessage = new J1587SendMessage(sendBuffer, 1);

                rc = ApciDef.ReturnCode.RTN_SENDMSG_H_NO_RESPONSE;
                // Reads take numberOfRetries + 1 tries, taken from the login copy, which already
                // holds the added one.
                byte j = localComStruct.numberOfRetries;

                J1587ReceiveMessage rcvMessage = null;
                while (((rc == ApciDef.ReturnCode.RTN_SENDMSG_H_NO_RESPONSE) || (rc == ApciDef.ReturnCode.RTN_SENDMSG_H_CHECKSUM_ERROR)) && (j > 0))
                {
                    rc = MyPort.SendReceive(sendMessage, pComStruct.sendTimeout, RcvFilter, 2, pComStruct.receiveTimeout, out rcvMessage);
                    j--;
                }


                if (rc == ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    if (rcvMessage == null)
                    {
                        return ApciDef.ReturnCode.RTN_UNIT_COMM;
                    }
                    // The reply type is in byte 4. DB, E8 and EB are the success types from the
                    // filters above.
                    switch (rcvMessage.Message[4])
                    {
                        case 0xDB:
                        case 0xE8:
                        case 0xEB:
                            {
                                break;
                            }
                        case 0xE2:
                            {
                                return ApciDef.ReturnCode.RTN_WRONG_PASSWORD;
                            }
                        default:
                            {
                                MyLog.InsertUnexpectedError("M2006 C0001", rcvMessage.Message[4]);
                                return ApciDef.ReturnCode.RTN_UNIT_COMM;
                            }
                    }

                    // A reply is 5 header bytes followed by the payload. A reply of any other
                    // length fails the whole read.
                    if (rcvMessage.Length != 5 + packetLength)
                    {
                        return ApciDef.ReturnCode.RTN_INCORRECT_DATA_LENGTH;
                    }

                    Array.Copy(rcvMessage.Message, 5, puchBuffer, i, packetLength);
                    if (i == 0x00)
                    {
                        pulTime = rcvMessage.TimeStamp;
                    }
                }
                else
                {
                    return rc;
                }

                // After a cut packet, moves i back so the +0x0F at the top advances by exactly
                // packetLength. In the example, i moves by 8 and the next packet starts at 0x10000
                // using the 3-byte form.
                if (overlapping != 0)
                {
                    i = (ushort)(i - 0x0F + packetLength);
                }
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        #endregion

        #region Write

        /// <summary>
        /// Validates the request and logs in through LoginEcu. For memory type 3 it reads the
        /// current values before encoding and writing the new ones, then updates the checksum from
        /// the old and new bytes. The old value must be read before the write, and the checksum is
        /// touched only after the write succeeds, so a failed write leaves the checksum unchanged.
        /// </summary>
        internal static ApciDef.ReturnCode WriteNumericParameter(Port MyPort, Login MyLogin, Log MyLog, ApciDb.ParameterStruct param, ref ApciDef.ComProps comStruct, ref double[] value, ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint)
        {
            oldFingerPrint = new ApciDef.Fingerprint();
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            ApciDef.ComProps localComStruct = comStruct;
            if (localComStruct.numberOfRetries != 0xFF)
            {
                localComStruct.numberOfRetries++;
            }

            ApciDb.DescrambledParameterStruct parameterStruct;
            ApciDef.ReturnCode rc = DescrambleAndValidate(param, out parameterStruct, NumOrStr.Numeric, RwAccess.Write);
            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return rc;
            }

            byte memoryType;
            byte maxMessageLength;
            rc = LoginEcu(MyLogin, parameterStruct, localComStruct, newFingerPrint, oldFingerPrint, out memoryType, out maxMessageLength);
            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return rc;
            }

            // The old-value read can return at most 4096 elements, so dataLength / bDataSize must
            // not exceed that.
            double[] dOldValue = new double[4096];
            if (memoryType == 0x03)
            {
                rc = ReadNumericParameterInternal(MyPort, MyLogin, MyLog, parameterStruct, ref localComStruct, dOldValue);
                if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return rc;
                }
            }

            byte[] data = GetArrayFromValue(parameterStruct, value);

            rc = WriteData(MyPort, MyLog, memoryType, maxMessageLength, data, localComStruct, parameterStruct);
            if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return rc;
            }

            if (memoryType == 0x03)
            {
                // The old bytes are rebuilt by encoding the decoded old values with the same
                // scaling, not copied from the raw read.
                byte[] oldValue = GetArrayFromValue(parameterStruct, dOldValue);
                rc = UpdateChecksum(MyPort, MyLogin, MyLog, oldValue, data, localComStruct, parameterStruct, newFingerPrint);
                if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return rc;
                }
            }
            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        /// <summary>
        /// Internal numeric read that skips validation and the cache; the timestamp is discarded.
        /// </summary>
        private static ApciDef.ReturnCode ReadNumericParameterInternal(Port MyPort, Login MyLogin, Log MyLog, ApciDb.DescrambledParameterStruct param, ref ApciDef.ComProps comStruct, double[] dValue)
        {
            var fingerPrintStruct = new ApciDef.Fingerprint();
            return ReadParameter(MyPort, MyLogin, MyLog, NumOrStr.Numeric, param, ref comStruct, dValue, out uint dummyTimer, fingerPrintStruct, false);
        }
        #endregion
        #region WriteString

        /// <summary>
        /// Used for checksum writes. isExternalCall false skips validation, the old-value read and
        /// the checksum update, so the call does not loop back through UpdateChecksum.
        /// </summary>
        private static ApciDef.ReturnCode WriteStringParameterInternal(Port MyPort, Login MyLogin, Log MyLog, ApciDb.ParameterStruct parameterStruct, ref ApciDef.ComProps comStruct, StringBuilder sValue, ApciDef.Fingerprint newFingerPrint)
        {
            ApciDef.Fingerprint oldFingerPrint;
            return WriteStringParameter(MyPort, MyLogin, MyLog, parameterStruct, ref comStruct, sValue, newFingerPrint, out oldFingerPrint, false);
        }

        /// <summary>
        /// String write that follows the numeric sequence. External calls are validated and, for
        /// memory type 3, read the old string, write the new one, then update the checksum.
        /// Internal calls only log in and write.
        /// </summary>
        internal static ApciDef.ReturnCode WriteStringParameter(Port MyPort, Login MyLogin, Log MyLog, ApciDb.ParameterStruct parameterStruct, ref ApciDef.ComProps comStruct, StringBuilder sValue, ApciDef.Fingerprint newFingerPrint, out ApciDef.Fingerprint oldFingerPrint, bool isExternalCall)
        {
            oldFingerPrint = null;
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            ApciDef.ComProps localComStruct = comStruct;
            if (localComStruct.numberOfRetries != 0xFF)
            {
                localComStruct.numberOfRetries++;
            }

            ApciDb.DescrambledParameterStruct descrambledStruct = new ApciDb.DescrambledParameterStruct(parameterStruct);
            if (isExternalCall)
            {
                ApciDef.ReturnCode rc = DescrambleAndValidate(parameterStruct, out descrambledStruct, NumOrStr.String, RwAccess.Write);
                if (rc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return rc;
                }
            }

            byte memoryType;
            byte maxMessageLength;
            ApciDef.ReturnCode loginRc = LoginEcu(MyLogin, descrambledStruct, localComStruct, newFingerPrint, oldFingerPrint, out memoryType, out maxMessageLength);
            if (loginRc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return loginRc;
            }

            StringBuilder sOldValue = new StringBuilder(256);
            if (memoryType == 0x03 & isExternalCall == true)
            {
                loginRc = ReadStringParameterInternal(MyPort, MyLogin, MyLog, descrambledStruct, ref localComStruct, sOldValue);
                if (loginRc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return loginRc;
                }
            }

            // The number of bytes sent is CalculateDataLength (bDataSize for format 1), not the
            // string length, so the converted array must be at least that long.
            byte[] newValue = sValue.ToLatin1ByteArray();

            loginRc = WriteData(MyPort, MyLog, memoryType, maxMessageLength, newValue, localComStruct, descrambledStruct);
            if (loginRc != ApciDef.ReturnCode.RTN_SUCCESS)
            {
                return loginRc;
            }

            if (memoryType == 0x03 & isExternalCall == true)
            {
                loginRc = UpdateChecksum(MyPort, MyLogin, MyLog, sOldValue.ToLatin1ByteArray(), newValue, localComStruct, descrambledStruct, newFingerPrint);
                if (loginRc != ApciDef.ReturnCode.RTN_SUCCESS)
                {
                    return loginRc;
                }
            }

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }
        #endregion

        #region Control Functions

        /// <summary>
        /// All four cache controls require InitCache to have run and ENABLE_PARAMETER_CACHE to be
        /// set; otherwise they return before touching the cache.
        /// </summary>
        internal static ApciDef.ReturnCode SetCacheProperties(byte mid, ApciDef.CacheProperties cachePropertiesStruct)
        {
            if (MyCache == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            if (!Authorization.ENABLE_PARAMETER_CACHE)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // Only method 0 with frame size 0x15 is accepted. Anything else is rejected and the
            // cache is left unchanged.
            if ((cachePropertiesStruct.uchMethod != 0x00) || (cachePropertiesStruct.uchFrameSize != 0x15))
            {
                return ApciDef.ReturnCode.RTN_INVALID_PARAMETER;
            }

            MyCache.SetProperties(mid, cachePropertiesStruct);

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        internal static ApciDef.ReturnCode SetCacheMode(byte mid, byte mode)
        {
            if (MyCache == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            if (!Authorization.ENABLE_PARAMETER_CACHE)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // Only modes 0 and 1 are accepted; mode governs whether IsCacheOn reports the unit as
            // cached in ReadParameter.
            if ((mode != 0x00) && (mode != 0x01))
            {
                return ApciDef.ReturnCode.RTN_INVALID_PARAMETER;
            }

            MyCache.SetMode(mid, mode);
            return ApciDef.ReturnCode.RTN_SUCCESS;
        }


        internal static ApciDef.ReturnCode ClearCache(byte mid)
        {
            if (MyCache == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            if (!Authorization.ENABLE_PARAMETER_CACHE)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // Acts on the cache entries of this unit number only.
            MyCache.Clear(mid);

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        internal static ApciDef.ReturnCode FreeCache(byte mid)
        {
            if (MyCache == null)
            {
                return ApciDef.ReturnCode.RTN_NO_CONNECTION;
            }

            if (!Authorization.ENABLE_PARAMETER_CACHE)
            {
                return ApciDef.ReturnCode.RTN_NO_LEVEL_ACCESS;
            }

            // Acts on this unit number only, like ClearCache but through Free.
            MyCache.Free(mid);

            return ApciDef.ReturnCode.RTN_SUCCESS;
        }

        #endregion

        /// <summary>
        /// Creates a new cache and assigns it to the shared field, replacing any earlier instance;
        /// the method always returns true.
        /// </summary>
        public static bool InitCache()
        {
            MyCache = new Cache.ParameterCache();
            return true;
        }
    }
}
