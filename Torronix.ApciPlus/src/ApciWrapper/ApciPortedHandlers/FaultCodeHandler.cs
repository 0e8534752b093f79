/*
 * Requests the diagnostic code list of one MID over J1587, decodes each identifier/DCC pair into a
 * FaultCode, and can follow each code with a PID 195 request that fills in make, raw diagnostic
 * info and first and last occurrence times. Decoded codes go into two static 256-slot arrays whose
 * byte counters act as stack tops. A ReadFirst call fills its array and returns the last code
 * stored, and each later ReadNext call pops one more until the counter reaches zero. Extended
 * reads wrap their requests in the data-link escape PID, read page 1, then read pages 5 and 7 only
 * when page 1 flags faults there, and add every page to the same array. Clear calls send a PID 195
 * request with a clear-type DCC and check the echoed reply; every exchange retries only on
 * SEND_FAILED or TIMEOUT.
 */
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    /// <summary>
    /// Each public method's return value, if ApciDef.ReturnCode.SUCCESS,
    /// is set if no error occurred within the ApcPlus routine.
    /// </summary>

    internal static class FaultCodeHandler
    {
        #region Static members
        /// <summary>
        /// Holds the number of decoded standard codes not yet handed out. ReadFirstFaultCode uses
        /// it as the fill index and ReadNextFaultCode decrements it, so it is shared by every
        /// caller of this static class.
        /// </summary>
        private static byte _faultCodeCounter; // To fill FaultCode_Struct, a helper
        /// <summary>
        /// Does the same for the extended array, and keeps growing across the page 1, 5 and 7 reads
        /// of one ReadFirstExtendedFaultCode call.
        /// </summary>
        private static byte _extendedFaultCodeCounter; // To fill extended FaultCode_Struct, a helper
        /// <summary>
        /// Outgoing DCCs carry the request type in the top two bits: DccRequestGet sets both of
        /// them and DccRequestClear sets only bit 6 (see GetDiagnosticCodeChar).
        /// </summary>
        private const byte DccRequestGet = 0xC0; //Request a list of one or more Diagnostic Fault codes
        private const byte DccRequestClear = 0x40; //Request to clear a list of one or more Diagnostic Fault codes
        /// <summary>
        /// In incoming DCCs the same two top bits mean other things. Bit 7 says a count byte
        /// follows and bit 6 marks the fault inactive; bit 5 set means page 1, bit 4 set means the
        /// identifier is a SID, and the low four bits are the FMI.
        /// </summary>
        private const byte DccFaultCountIncluded = 0x80;
        private const byte DccFaultInactive = 0x40;
        private const byte DccPage1BitSet = 0x20;
        private const byte DccSidBitSet = 0x10;
        private const byte DccFourBitFilter = 0x0F;
        /// <summary>
        /// Every request built here starts with this MID as sender.
        /// </summary>
        private const byte ToolMid = 172;
        private const byte PidRequest = 128;
        private const byte PidDiagnosticCodes = 194;
        private const byte PidDiagnosticDataRequest = 195;
        private const byte PidDiagnosticDataResponse = 196;
        private const byte PidRequestRejected = 226;
        private const byte PidDataLinkEscape = 254;
        /// <summary>
        /// Fills the MailboxFilter fields the code leaves open. It lies above every value the code
        /// puts in those fields, the largest being 196 + 1536.
        /// </summary>
        private const ushort FilterAny = 9999;
        /// <summary>
        /// Because both counters are bytes, any index they can hold fits these 256 slots.
        /// </summary>
        private static readonly ApciDef.FaultCode[] MyFaultCodeStruct = new ApciDef.FaultCode[256];
        private static readonly ApciDef.FaultCode[] MyExtendedFaultCodeStruct = new ApciDef.FaultCode[256];
        #endregion

        /// <summary>
        /// Returns 1 only for an exact, case-sensitive match with one of the four listed make
        /// strings, otherwise 0. Only architecture 1 has its time bytes decoded in
        /// ExtractDiagnosticInfo.
        /// </summary>
        private static byte GetArchitecture(string make)
        {
            if (make == "TORRONIX" || make == "MACK4" || make == "VOOBD" || make == "VOOBN")
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Requests mid's PID 194 list, decodes it into MyFaultCodeStruct and can add diagnostic
        /// data for each code. It returns the last decoded code and puts the total in count;
        /// ReadNextFaultCode hands out the rest.
        /// </summary>
        internal static ApciDef.ReturnCode ReadFirstFaultCode(Port myPort, Log myLog, byte mid, ref ApciDef.ComProps comStruct, byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
        {
            faultCode = null;
            count = 0;
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_READ_FIRST_FAULT_CODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }

            ApciDef.ComProps comProps = comStruct;
            // numberOfRetries counts the retries after the first try, so one is added to get the
            // number of attempts. At 255 it is left alone, because the byte would wrap to 0 and
            // the send loop would never run.
            if (comProps.numberOfRetries != 255)
            {
                comProps.numberOfRetries++;
            }

            var filter = new MailboxFilter(mid, PidDiagnosticCodes, FilterAny, FilterAny, FilterAny);
            // This is a PID 128 request to mid asking for PID 194; the filter above takes replies
            // sent by mid that carry PID 194.
            var request = new J1587SendMessage(new byte[] { ToolMid, PidRequest, PidDiagnosticCodes, mid }, 1);
            ApciDef.ReturnCode result = ApciDef.ReturnCode.SEND_FAILED;
            byte retriesLeft = comProps.numberOfRetries;
            J1587ReceiveMessage response = null;
            // Only SEND_FAILED and TIMEOUT are retried; any other result, SUCCESS included, ends
            // the loop at once.
            while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
            {
                result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                retriesLeft--;
            }

            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                return result;
            }
            // A null response also lands here, because null compares unequal to 194; it is logged
            // with 0.
            if (response?.Message[1] != PidDiagnosticCodes)
            {
                myLog.InsertUnexpectedError("M2004 C0001", response == null ? 0u : response.Message[1]);
                return ApciDef.ReturnCode.UNEXPECTED_ERROR;
            }

            // Reply layout: [0] sender MID, [1] PID 194, [2] byte count n, then n bytes of
            // identifier/DCC pairs. Each pair is followed by a count byte when bit 7 of its DCC is
            // set.
            byte[] message = response.Message;
            int dataLength = message[2];
            // The count byte must match the bytes actually received; for example, a 9-byte reply
            // must say 6.
            if (dataLength != response.Length - 3)
            {
                return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
            }
            // An empty list returns SUCCESS with faultCode null and count 0.
            if (dataLength == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            int end = dataLength + 3;
            int index = 3;
            // The counter is reset so the array is rebuilt from slot 0. At two bytes per code, 255
            // data bytes hold at most 127 codes, well inside 256 slots.
            _faultCodeCounter = 0;
            while (index < end)
            {
                var code = new ApciDef.FaultCode { make = "", identifier = message[index] };
                // FaultCode is a reference type, so the fields set below are seen through this
                // array slot even though they are set after the store.
                MyFaultCodeStruct[_faultCodeCounter] = code;
                index++;
                // An identifier with no DCC after it makes the whole list invalid. The counter is
                // zeroed so ReadNextFaultCode has nothing to return.
                if (index >= end)
                {
                    _faultCodeCounter = 0;
                    return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                }

                byte dcc = message[index];
                // Page 2 identifiers are stored as byte + 256, so one range of 0..511 covers both
                // pages. Example: the pair 0x10, 0x54 has the page bit clear, giving identifier
                // 272; the SID bit is set, giving type 1; the code is inactive, has FMI 4 and has
                // no count byte.
                if ((dcc & DccPage1BitSet) == 0)
                {
                    code.identifier = (short)(code.identifier + 256);
                }
                if ((dcc & DccSidBitSet) != 0)
                {
                    code.type = 1;
                }
                else
                {
                    code.type = 0;
                }
                if ((dcc & DccFaultInactive) != 0)
                {
                    code.active = 0;
                }
                else
                {
                    code.active = 1;
                }
                code.fmi = (byte)(dcc & DccFourBitFilter);
                // Example: the bytes 0x5A, 0xA3, 0x07 give identifier 90 on page 1, type 0, active
                // and FMI 3. Because bit 7 is set, counter 7 is taken from the third byte.
                if ((dcc & DccFaultCountIncluded) != 0)
                {
                    code.countIncluded = 1;
                    index++;
                    if (index >= end)
                    {
                        _faultCodeCounter = 0;
                        return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                    }
                    code.counter = message[index];
                }
                else
                {
                    code.countIncluded = 0;
                    code.counter = 0;
                }
                index++;
                _faultCodeCounter++;
            }
            count = _faultCodeCounter;

            // This optional second phase sends one PID 195 request per decoded code, answered by
            // PID 196 from mid. The filter is retargeted in place for those replies.
            if (wantTimes == 1)
            {
                filter.SendMID = mid;
                filter.PID = PidDiagnosticDataResponse;
                filter.RecMID = FilterAny;
                filter.PCMD = FilterAny;
                filter.PPID = FilterAny;

                bool timesUnsupported = false;
                // timesUnsupported ends the loop after a code whose request timed out on every
                // attempt. The remaining codes keep their list-only data and the call still
                // succeeds.
                for (int i = 0; !timesUnsupported && i < _faultCodeCounter; i++)
                {
                    ApciDef.FaultCode code = MyFaultCodeStruct[i];
                    bool isPage1 = code.identifier <= 255;
                    // The DCC is rebuilt with the get-request bits. For example, identifier 272 as
                    // a SID with FMI 4 is sent as identifier byte 16 with DCC 0xC0|0x10|0x04 =
                    // 0xD4.
                    byte dcc = GetDiagnosticCodeCharForList(code.fmi, isPage1, code.type != 0);
                    byte identifier = isPage1 ? (byte)code.identifier : (byte)(code.identifier - 256);

                    // After the tool MID come PID 195, data length 3, then the target MID,
                    // identifier and DCC.
                    request = new J1587SendMessage(new byte[] { ToolMid, PidDiagnosticDataRequest, 3, mid, identifier, dcc }, 1);
                    result = ApciDef.ReturnCode.SEND_FAILED;
                    retriesLeft = comProps.numberOfRetries;
                    while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
                    {
                        result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                        retriesLeft--;
                    }

                    switch (result)
                    {
                        case ApciDef.ReturnCode.SUCCESS:
                            if (response.Message[1] == PidDiagnosticDataResponse)
                            {
                                // Skip(2) drops the sender MID and PID, so the list starts at the
                                // data length byte as ExtractDiagnosticInfo expects. A reply that
                                // does not match leaves the code unchanged.
                                ExtractDiagnosticInfo(identifier, dcc, response.Message.Skip(2).ToList(), code);
                            }
                            else
                            {
                                // A reply with any other PID, or any non-timeout failure below,
                                // discards the whole list and not just this code.
                                count = 0;
                                _faultCodeCounter = 0;
                                myLog.InsertUnexpectedError("M2004 C0002", response.Message[1]);
                                return ApciDef.ReturnCode.UNEXPECTED_ERROR;
                            }
                            break;
                        case ApciDef.ReturnCode.TIMEOUT:
                            timesUnsupported = true;
                            break;
                        default:
                            count = 0;
                            _faultCodeCounter = 0;
                            return result;
                    }
                }
            }

            // The highest slot is handed out first. With codes in slots 0, 1 and 2 this returns
            // slot 2 and leaves the counter at 2 for ReadNextFaultCode. The parse loop stored at
            // least one code before reaching here, so the counter can't wrap.
            _faultCodeCounter--;
            faultCode = MyFaultCodeStruct[_faultCodeCounter];
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Compares only the first length bytes; it is used to spot a 10-byte time block filled
        /// with 254.
        /// </summary>
        private static bool AllBytesEqualToByte(byte[] data, int length, byte value)
        {
            for (int i = 0; i < length; i++)
            {
                if (data[i] != value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the first four bytes as a little-endian value; for example, 0x10, 0x27, 0x00, 0x00
        /// gives 10000.
        /// </summary>
        private static uint LongFromBytes(byte[] bytes)
        {
            return bytes[0] | (uint)bytes[1] << 8 | (uint)bytes[2] << 16 | (uint)bytes[3] << 24;
        }

        /// <summary>
        /// Fills make, architecture and diagnostic info of fault from a PID 196 payload. The
        /// payload is [0] length L, [1] identifier, [2] DCC, then L - 2 bytes: up to 5 make bytes,
        /// with the rest kept as diagnostic info. Any mismatch returns silently and leaves fault as
        /// it was.
        /// </summary>
        private static void ExtractDiagnosticInfo(byte expectedIdentifier, byte expectedDcc, IList<byte> pid196Message, ApciDef.FaultCode fault)
        {
            // The payload needs the three header bytes, an L of at least 3, at least L bytes after
            // the length byte, and an echo of the identifier and DCC that were asked for.
            if (pid196Message.Count < 3 || pid196Message[0] < 3 || pid196Message.Count <= pid196Message[0] || pid196Message[1] != expectedIdentifier || pid196Message[2] != expectedDcc)
            {
                return;
            }

            List<byte> remaining = pid196Message.ToList().Skip(3).ToList();
            // Counts the bytes after identifier and DCC. L = 15 gives 13: 5 make bytes and 8 info
            // bytes.
            int remainingLength = pid196Message[0] - 2;
            int makeLength = 5;
            // A short payload takes all its bytes as make and leaves no info.
            if (remainingLength < makeLength)
            {
                makeLength = remainingLength;
            }

            fault.make = Extensions.ToLatin1String(remaining.Take(makeLength));
            remaining = remaining.Skip(makeLength).ToList();
            remainingLength -= makeLength;
            fault.architecture = GetArchitecture(fault.make);
            // This is zero when the make took every byte. It can't go negative, because makeLength
            // never exceeds remainingLength.
            fault.diagnosticInfoLength = (byte)remainingLength;
            if (remainingLength <= 0)
            {
                return;
            }

            // Take drops any bytes past L that Skip(3) kept.
            fault.diagnosticInfo = remaining.Take(remainingLength).ToArray();
            if (fault.architecture != 1)
            {
                return;
            }

            // Eight info bytes are two four-byte counts scaled by 0.05, so 10000 becomes 500. Info
            // of any length other than 8 or 10 is kept only as raw bytes, with timesIncluded
            // unset.
            if (remainingLength == 8)
            {
                fault.timesIncluded = 1;
                fault.firstTime = LongFromBytes(remaining.ToArray()) * 0.05;
                fault.lastTime = LongFromBytes(remaining.Skip(4).ToArray()) * 0.05;
            }
            else if (remainingLength == 10)
            {
                // When all ten bytes are 254, timesIncluded stays unset and the calendar fields
                // are not touched.
                if (AllBytesEqualToByte(remaining.ToArray(), remainingLength, 254))
                {
                    return;
                }
                // Otherwise the ten bytes are taken as-is as year, month, day, hour and minute of
                // the first occurrence, then of the last.
                fault.timesIncluded = 2;
                fault.firstYear = remaining[0];
                fault.firstMonth = remaining[1];
                fault.firstDay = remaining[2];
                fault.firstHour = remaining[3];
                fault.firstMinute = remaining[4];
                fault.lastYear = remaining[5];
                fault.lastMonth = remaining[6];
                fault.lastDay = remaining[7];
                fault.lastHour = remaining[8];
                fault.lastMinute = remaining[9];
            }
        }

        /// <summary>
        /// Pops the next code stored by ReadFirstFaultCode, moving down towards slot 0. Once the
        /// counter is zero, including after a failed read zeroed it, this returns
        /// NO_MORE_FAULT_CODES.
        /// </summary>
        internal static ApciDef.ReturnCode ReadNextFaultCode(Port myPort, out ApciDef.FaultCode faultCode)
        {
            faultCode = null;
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_READ_NEXT_FAULT_CODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }
            if (_faultCodeCounter == 0)
            {
                return ApciDef.ReturnCode.NO_MORE_FAULT_CODES;
            }
            _faultCodeCounter--;
            faultCode = MyFaultCodeStruct[_faultCodeCounter];
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Reads one page's extended list through the data-link escape PID and appends its codes to
        /// MyExtendedFaultCodeStruct from the current counter. On failure it returns without
        /// undoing anything, leaving the caller to zero the counter. The out flags report whether
        /// page 1 listed the markers for pages 5/6 and 7/8.
        /// </summary>
        private static ApciDef.ReturnCode InternalReadFirstExtendedFaultCode(Port myPort, Log myLog, byte mid, byte page, ApciDef.ComProps comProps, byte wantTimes, out bool hasFaultsInPage56, out bool hasFaultsInPage78)
        {
            // Records where this page's codes start, so the times phase below touches only them.
            byte firstNewIndex = _extendedFaultCodeCounter;
            hasFaultsInPage56 = false;
            hasFaultsInPage78 = false;

            byte pageParameter;
            uint pageOffset;
            // Page 5 codes get 1024 added and page 7 codes get 1536. Stored identifiers are
            // therefore 0..511 for pages 1/2, 1024..1535 for 5/6 and 1536..2047 for 7/8;
            // ClearSingleExtendedFaultCode reverses this.
            switch (page)
            {
                case 1:
                    pageOffset = 0u;
                    pageParameter = 212;
                    break;
                case 5:
                    pageOffset = 1024u;
                    pageParameter = 245;
                    break;
                case 7:
                    pageOffset = 1536u;
                    pageParameter = 247;
                    break;
                default:
                    myLog.InsertUnexpectedError("M2005 C0003", page);
                    return ApciDef.ReturnCode.UNEXPECTED_ERROR;
            }

            // The PID 128 request for PID 194 is wrapped in PID 254 to mid with 4 data bytes, the
            // first being the page parameter. The filter expects mid's PID 254 reply with that
            // page parameter and 194 plus the page offset.
            var filter = new MailboxFilter(mid, PidDataLinkEscape, FilterAny, pageParameter, (ushort)(PidDiagnosticCodes + pageOffset));
            var request = new J1587SendMessage(new byte[] { ToolMid, PidDataLinkEscape, mid, 4, pageParameter, PidRequest, PidDiagnosticCodes, mid }, 1);
            ApciDef.ReturnCode result = ApciDef.ReturnCode.SEND_FAILED;
            byte retriesLeft = comProps.numberOfRetries;
            J1587ReceiveMessage response = null;
            while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
            {
                result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                retriesLeft--;
            }

            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                return result;
            }
            // Wrapped reply layout: [4] page parameter, [5] PID 194, [6] byte count n, then n
            // bytes from index 7, parsed like the standard list.
            if (response?.Message[5] != PidDiagnosticCodes)
            {
                myLog.InsertUnexpectedError("M2005 C0001", response == null ? 0u : response.Message[5]);
                return ApciDef.ReturnCode.UNEXPECTED_ERROR;
            }

            byte[] message = response.Message;
            int dataLength = message[6];
            if (dataLength != response.Length - 7)
            {
                return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
            }
            if (dataLength == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            int end = dataLength + 7;
            int index = 7;
            while (index < end)
            {
                // pageOffset is added before the page-bit check. For example, byte 20 on page 5
                // with the page bit clear becomes 20 + 1024 + 256 = 1300.
                var code = new ApciDef.FaultCode { make = "", identifier = (short)(message[index] + pageOffset) };
                MyExtendedFaultCodeStruct[_extendedFaultCodeCounter] = code;
                index++;
                // Truncated data stops the read here; codes already counted stay in the array
                // until the caller zeroes the counter.
                if (index >= end)
                {
                    return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                }

                byte dcc = message[index];
                if ((dcc & DccPage1BitSet) == 0)
                {
                    code.identifier = (short)(code.identifier + 256);
                }
                // Extended codes use type 3 for a SID and 2 for a PID, which keeps them apart from
                // the standard 1 and 0; the extended clear method accepts only these two.
                if ((dcc & DccSidBitSet) != 0)
                {
                    code.type = 3;
                }
                else
                {
                    code.type = 2;
                }
                if ((dcc & DccFaultInactive) != 0)
                {
                    code.active = 0;
                }
                else
                {
                    code.active = 1;
                }
                code.fmi = (byte)(dcc & DccFourBitFilter);
                if ((dcc & DccFaultCountIncluded) != 0)
                {
                    code.countIncluded = 1;
                    index++;
                    if (index >= end)
                    {
                        return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                    }
                    code.counter = message[index];
                }
                else
                {
                    code.countIncluded = 0;
                    code.counter = 0;
                }
                index++;

                // A page 1 SID 245 or 247 entry only flags that pages 5/6 or 7/8 hold faults. It
                // is not counted, so the next code overwrites its slot. Only the page 1 read can
                // produce these values, since other pages add an offset.
                if (code.identifier == 245 && code.type == 3)
                {
                    hasFaultsInPage56 = true;
                }
                else if (code.identifier == 247 && code.type == 3)
                {
                    hasFaultsInPage78 = true;
                }
                else
                {
                    _extendedFaultCodeCounter++;
                }
            }

            if (wantTimes == 1)
            {
                // Times requests for this page go through the same escape PID with the page
                // parameter, and replies are filtered on 196 plus the page offset.
                filter = new MailboxFilter(mid, PidDataLinkEscape, FilterAny, pageParameter, (ushort)(PidDiagnosticDataResponse + pageOffset));
                bool timesUnsupported = false;
                for (int i = firstNewIndex; !timesUnsupported && i < _extendedFaultCodeCounter; i++)
                {
                    ApciDef.FaultCode code = MyExtendedFaultCodeStruct[i];
                    // Example: stored 1300 on page 5 gives 276, so the page bit is clear and the
                    // identifier byte is 20.
                    long pageRelativeIdentifier = code.identifier - pageOffset;
                    bool isPage1 = pageRelativeIdentifier <= 255L;
                    // type != 2 marks a SID code for bit 4 of the DCC.
                    byte dcc = GetDiagnosticCodeCharForList(code.fmi, isPage1, code.type != 2);
                    byte identifier = isPage1 ? (byte)pageRelativeIdentifier : (byte)(pageRelativeIdentifier - 256L);

                    request = new J1587SendMessage(new byte[] { ToolMid, PidDataLinkEscape, mid, 6, pageParameter, PidDiagnosticDataRequest, 3, mid, identifier, dcc }, 1);
                    result = ApciDef.ReturnCode.SEND_FAILED;
                    retriesLeft = comProps.numberOfRetries;
                    while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
                    {
                        result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                        retriesLeft--;
                    }

                    switch (result)
                    {
                        case ApciDef.ReturnCode.SUCCESS:
                            if (response.Message[5] == PidDiagnosticDataResponse)
                            {
                                // Skip(6) puts the inner length byte at index 0.
                                ExtractDiagnosticInfo(identifier, dcc, response.Message.Skip(6).ToList(), code);
                            }
                            else
                            {
                                myLog.InsertUnexpectedError("M2005 C0002", response.Message[5]);
                                return ApciDef.ReturnCode.UNEXPECTED_ERROR;
                            }
                            break;
                        // As in the standard read, a code that times out on every attempt stops
                        // the times phase for the rest of this page.
                        case ApciDef.ReturnCode.TIMEOUT:
                            timesUnsupported = true;
                            break;
                        default:
                            return result;
                    }
                }
            }

            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Collects mid's extended codes from page 1, and from pages 5 and 7 when page 1 flags
        /// them, then returns the last stored code and the total. ReadNextExtendedFaultCode pops
        /// the rest. A failure on any page zeroes the counter, so no partial list is handed out.
        /// </summary>
        internal static ApciDef.ReturnCode ReadFirstExtendedFaultCode(Port myPort, Log myLog, byte mid, ref ApciDef.ComProps comStruct, byte wantTimes, out ApciDef.FaultCode faultCode, out int count)
        {
            faultCode = null;
            count = 0;
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_READ_FIRST_EXTENDED_FAULTCODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }

            ApciDef.ComProps comProps = comStruct;
            if (comProps.numberOfRetries != 255)
            {
                comProps.numberOfRetries++;
            }

            // Zeroed once here; each page read appends behind the one before it.
            _extendedFaultCodeCounter = 0;
            bool hasFaultsInPage56;
            bool hasFaultsInPage78;
            ApciDef.ReturnCode result = InternalReadFirstExtendedFaultCode(myPort, myLog, mid, 1, comProps, wantTimes, out hasFaultsInPage56, out hasFaultsInPage78);
            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                _extendedFaultCodeCounter = 0;
                return result;
            }

            if (hasFaultsInPage56)
            {
                result = InternalReadFirstExtendedFaultCode(myPort, myLog, mid, 5, comProps, wantTimes, out _, out _);
                if (result != ApciDef.ReturnCode.SUCCESS)
                {
                    _extendedFaultCodeCounter = 0;
                    return result;
                }
            }

            if (hasFaultsInPage78)
            {
                result = InternalReadFirstExtendedFaultCode(myPort, myLog, mid, 7, comProps, wantTimes, out _, out _);
                if (result != ApciDef.ReturnCode.SUCCESS)
                {
                    _extendedFaultCodeCounter = 0;
                    return result;
                }
            }

            // With no codes the call returns SUCCESS with faultCode null and count 0.
            if (_extendedFaultCodeCounter == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            count = _extendedFaultCodeCounter;
            // Example: five codes across the pages fill slots 0..4; slot 4 is returned and the
            // counter stays at 4.
            _extendedFaultCodeCounter--;
            faultCode = MyExtendedFaultCodeStruct[_extendedFaultCodeCounter];
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Pops the next code left by ReadFirstExtendedFaultCode, from the highest remaining slot
        /// down to slot 0.
        /// </summary>
        internal static ApciDef.ReturnCode ReadNextExtendedFaultCode(Port myPort, out ApciDef.FaultCode faultCode)
        {
            faultCode = null;
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_READ_NEXT_EXTENDED_FAULT_CODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }
            if (_extendedFaultCodeCounter == 0)
            {
                return ApciDef.ReturnCode.NO_MORE_FAULT_CODES;
            }
            _extendedFaultCodeCounter--;
            faultCode = MyExtendedFaultCodeStruct[_extendedFaultCodeCounter];
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Asks mid to clear all codes with a PID 195 request whose identifier is 0 and DCC is
        /// 0x80. That DCC has top bits 10, unlike the get (11) and clear-single (01) patterns. The
        /// method then waits for mid's PID 196 reply.
        /// </summary>
        internal static ApciDef.ReturnCode ClearFaultCodes(Port myPort, Log myLog, byte mid, ref ApciDef.ComProps comStruct)
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_CLEAR_FAULT_CODES)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }

            ApciDef.ComProps comProps = comStruct;
            if (comProps.numberOfRetries != 255)
            {
                comProps.numberOfRetries++;
            }

            var filter = new MailboxFilter(mid, PidDiagnosticDataResponse, FilterAny, FilterAny, FilterAny);
            var request = new J1587SendMessage(new byte[] { ToolMid, PidDiagnosticDataRequest, 3, mid, 0, 0x80 }, 1);
            ApciDef.ReturnCode result = ApciDef.ReturnCode.SEND_FAILED;
            byte retriesLeft = comProps.numberOfRetries;
            J1587ReceiveMessage response = null;
            while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
            {
                result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                retriesLeft--;
            }

            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                return result;
            }
            if (response?.Message[1] == PidDiagnosticDataResponse)
            {
                // Reply layout: [2] length, [3] identifier, [4] DCC. Success needs the echoed
                // DCC's top two bits to be 10 again; any other echo counts as rejected.
                if ((response.Message[4] & 0xC0) == 0x80)
                {
                    return ApciDef.ReturnCode.SUCCESS;
                }
                return ApciDef.ReturnCode.REQUEST_REJECTED;
            }

            // Null responses and other PIDs end here, logged with 0 or with the PID that arrived.
            myLog.InsertUnexpectedError("M2017 C0001", response == null ? 0u : response.Message[1]);
            return ApciDef.ReturnCode.UNEXPECTED_ERROR;
        }

        /// <summary>
        /// Builds an outgoing DCC from the request bits, bit 5 for page 1, bit 4 for a SID and the
        /// low four FMI bits, with higher FMI bits masked off. Example: clear with FMI 3 for a page
        /// 1 PID gives 0x40|0x20|0x03 = 0x63.
        /// </summary>
        private static byte GetDiagnosticCodeChar(byte requestType, byte fmi, bool isPage1, bool lowChar)
        {
            byte dcc = requestType;
            if (isPage1)
            {
                dcc |= DccPage1BitSet;
            }
            if (lowChar)
            {
                dcc |= DccSidBitSet;
            }
            dcc |= (byte)(fmi & DccFourBitFilter);
            return dcc;
        }

        private static byte GetDiagnosticCodeCharForClear(byte fmi, bool isPage1, bool lowChar)
        {
            return GetDiagnosticCodeChar(DccRequestClear, fmi, isPage1, lowChar);
        }

        private static byte GetDiagnosticCodeCharForList(byte fmi, bool isPage1, bool lowChar)
        {
            return GetDiagnosticCodeChar(DccRequestGet, fmi, isPage1, lowChar);
        }

        /// <summary>
        /// Clears one standard code (type 0 or 1, identifier 0..511, FMI 0..15) by sending its
        /// identifier and a clear-type DCC in a PID 195 request. Success needs a PID 196 reply that
        /// echoes exactly that identifier and DCC.
        /// </summary>
        internal static ApciDef.ReturnCode ClearSingleFaultCode(Port myPort, Log myLog, byte mid, ApciDef.FaultCode pFaultCodeStruct, ref ApciDef.ComProps pInComStruct)
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_CLEAR_SINGLE_FAULT_CODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }
            if (pFaultCodeStruct == null)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }

            ApciDef.ComProps comProps = pInComStruct;
            if (comProps.numberOfRetries != 255)
            {
                comProps.numberOfRetries++;
            }

            if (pFaultCodeStruct.fmi > 15)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }
            if (pFaultCodeStruct.type != 0 && pFaultCodeStruct.type != 1)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }
            // Identifiers above 255 are on page 2; for example, 300 is sent as byte 44 with the
            // page bit clear.
            if (pFaultCodeStruct.identifier > 511)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }

            bool isPage1 = pFaultCodeStruct.identifier <= 255;
            byte dcc = GetDiagnosticCodeCharForClear(pFaultCodeStruct.fmi, isPage1, pFaultCodeStruct.type == 1);
            byte identifier = isPage1 ? (byte)pFaultCodeStruct.identifier : (byte)(pFaultCodeStruct.identifier - 256);

            var request = new J1587SendMessage(new byte[] { ToolMid, PidDiagnosticDataRequest, 3, mid, identifier, dcc }, 1);
            ApciDef.ReturnCode result = ApciDef.ReturnCode.SEND_FAILED;
            byte retriesLeft = comProps.numberOfRetries;
            var filter = new MailboxFilter(mid, PidDiagnosticDataResponse, FilterAny, FilterAny, FilterAny);
            J1587ReceiveMessage response = null;
            while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
            {
                result = myPort.SendReceive(request, comProps.sendTimeout, filter, comProps.receiveTimeout, out response);
                retriesLeft--;
            }

            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                return result;
            }
            if (response?.Message[1] == PidDiagnosticDataResponse)
            {
                // The data length must be 2, just the echoed identifier and DCC.
                if (response.Message[2] != 2)
                {
                    return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                }
                if (response.Message[3] != identifier || response.Message[4] != dcc)
                {
                    return ApciDef.ReturnCode.REQUEST_REJECTED;
                }
                return ApciDef.ReturnCode.SUCCESS;
            }

            myLog.InsertUnexpectedError("M2034 C0001", response == null ? 0u : response.Message[1]);
            return ApciDef.ReturnCode.UNEXPECTED_ERROR;
        }

        /// <summary>
        /// Clears one extended code (type 2 or 3) through the escape PID, turning its stored
        /// identifier back into page, page parameter and identifier byte.
        /// </summary>
        internal static ApciDef.ReturnCode ClearSingleExtendedFaultCode(Port myPort, Log myLog, byte mid, ApciDef.FaultCode pFaultCodeStruct, ref ApciDef.ComProps pInComStruct)
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.PORT_NOT_OPEN;
            }
            if (!Authorization.ENABLE_CLEAR_SINGLE_EXTENDED_FAULT_CODE)
            {
                return ApciDef.ReturnCode.NOT_AUTHORIZED;
            }
            if (pFaultCodeStruct == null)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }

            ApciDef.ComProps comProps = pInComStruct;
            if (comProps.numberOfRetries != 255)
            {
                comProps.numberOfRetries++;
            }

            // Example: 1300 / 256 = 5 gives page 6 and identifier byte 1300 - 1280 = 20, while
            // 1100 gives page 5 and byte 76. Identifiers 512..1023 fall on pages 3 and 4 and are
            // refused below.
            byte page = (byte)(pFaultCodeStruct.identifier / 256 + 1);
            byte identifier = (byte)(pFaultCodeStruct.identifier - 256 * (page - 1));
            byte pageParameter;
            uint pageOffset;
            switch (page)
            {
                case 1:
                case 2:
                    pageParameter = 212;
                    pageOffset = 0u;
                    break;
                case 5:
                case 6:
                    pageParameter = 245;
                    pageOffset = 1024u;
                    break;
                case 7:
                case 8:
                    pageParameter = 247;
                    pageOffset = 1536u;
                    break;
                default:
                    return ApciDef.ReturnCode.INVALID_PARAMETER;
            }

            if (pFaultCodeStruct.fmi > 15)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }
            if (pFaultCodeStruct.type != 2 && pFaultCodeStruct.type != 3)
            {
                return ApciDef.ReturnCode.INVALID_PARAMETER;
            }

            // Odd pages are the ones with the page bit set; pages 6 and 8 clear it, matching the
            // +256 added when reading.
            bool isPage1 = page == 1 || page == 5 || page == 7;
            byte dcc = GetDiagnosticCodeCharForClear(pFaultCodeStruct.fmi, isPage1, pFaultCodeStruct.type == 3);

            var request = new J1587SendMessage(new byte[] { ToolMid, PidDataLinkEscape, mid, 6, pageParameter, PidDiagnosticDataRequest, 3, mid, identifier, dcc }, 1);
            ApciDef.ReturnCode result = ApciDef.ReturnCode.SEND_FAILED;
            byte retriesLeft = comProps.numberOfRetries;
            // The four filters cover replies addressed to the tool MID or to 127, each as either
            // this page's diagnostic data response or PID 226. The checks below tell which kind
            // arrived.
            var filters = new[]
            {
                new MailboxFilter(mid, PidDataLinkEscape, ToolMid, pageParameter, (ushort)(PidDiagnosticDataResponse + pageOffset)),
                new MailboxFilter(mid, PidDataLinkEscape, ToolMid, PidRequestRejected, FilterAny),
                new MailboxFilter(mid, PidDataLinkEscape, 127, pageParameter, (ushort)(PidDiagnosticDataResponse + pageOffset)),
                new MailboxFilter(mid, PidDataLinkEscape, 127, PidRequestRejected, FilterAny)
            };
            J1587ReceiveMessage response = null;
            while ((result == ApciDef.ReturnCode.SEND_FAILED || result == ApciDef.ReturnCode.TIMEOUT) && retriesLeft > 0)
            {
                result = myPort.SendReceive(request, comProps.sendTimeout, filters, (byte)filters.Length, comProps.receiveTimeout, out response);
                retriesLeft--;
            }

            if (result != ApciDef.ReturnCode.SUCCESS)
            {
                return result;
            }

            if (response != null)
            {
                // Index 4 holds the page parameter of a data reply, or 226 for a rejection.
                byte responsePage = response.Message[4];
                if (responsePage == 212 || responsePage == 245 || responsePage == 247)
                {
                    if (response.Message[5] != PidDiagnosticDataResponse)
                    {
                        myLog.InsertUnexpectedError("M2035 C0003", response.Message[5]);
                        return ApciDef.ReturnCode.UNEXPECTED_ERROR;
                    }
                    // An escape length of 5 and an inner data length of 2 mean the reply carries
                    // only the echoed identifier and DCC.
                    if (response.Message[3] != 5 || response.Message[6] != 2)
                    {
                        return ApciDef.ReturnCode.INVALID_MESSAGE_LENGTH;
                    }
                    if (response.Message[7] != identifier || response.Message[8] != dcc)
                    {
                        return ApciDef.ReturnCode.REQUEST_REJECTED;
                    }
                    return ApciDef.ReturnCode.SUCCESS;
                }
                // PID 226 in that slot returns REQUEST_NOT_SUPPORTED, which is distinct from
                // REQUEST_REJECTED for a wrong echo.
                if (responsePage == PidRequestRejected)
                {
                    return ApciDef.ReturnCode.REQUEST_NOT_SUPPORTED;
                }
            }

            myLog.InsertUnexpectedError("M2035 C0001", response == null ? 0u : response.Message[4]);
            return ApciDef.ReturnCode.UNEXPECTED_ERROR;
        }
    }
}
