/*
 * Sends diagnostic test commands to control units over a J1587 bus and turns their replies into
 * return codes, response codes and output bytes. Each public entry point first checks the port and
 * an authorization flag, then adds one to the retry count. It then picks a path by looking up the
 * unit's MID in the static mode table filled by SetModeForCode. The normal path logs in with
 * passwords unpacked from the test info buffer and sends one framed command; the code-0 path runs
 * fixed step sequences with seed-and-key unlocking and timed pulses. All bus traffic goes through
 * SendRecieve, which repeats an exchange only while the port reports busy or timeout.
 */
using System.Collections.Generic;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper.Communication;

namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers
{
    /// <summary>
    /// Static, so every caller in the process shares the one mode table below. Everything else a
    /// call needs arrives as parameters, and every method returns an ApciDef.ReturnCode with its
    /// out values set even on early returns.
    /// </summary>
    internal static class TestHandler
    {
        /// <summary>
        /// Mode flags indexed first by MID and then by code. Both are bytes, so every pair is a
        /// valid index into the 256 × 256 array. Column 0 sends a MID down the step-sequence
        /// helpers with their own framing. Column 200 switches it to sender byte 0x6F and a level 7
        /// login with raw password bytes. All entries start false, which means the normal path with
        /// sender 0xAC. Only SetModeForCode and ResetAllCodes write the table, and a flag stays set
        /// for later calls until one of them changes it.
        /// </summary>
        private static readonly bool[,] BModeForCodeList = new bool[256, 256];

        /// <summary>
        /// Runs a test on the unit with the given MID. In normal mode it sends command 0x2F through
        /// SendReceiveTestCommand, which logs in first and returns the unit's response code and
        /// data. In code-0 mode the first input byte selects a step sequence and only a response
        /// code comes back, so puchOutData stays a blank 256-byte buffer with length 0.
        /// </summary>
        internal static ApciDef.ReturnCode ExecuteTest(
            Port myPort,
            Login myLogin,
            Log myLog,
            byte mid,
            ref ApciDef.ComProps pInComStruct,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            // Outputs are set before any check, so every early return hands back response code 2,
            // zero length and a 256-byte buffer. 256 covers any length a single byte can express.
            puchResponseCode = 2;
            puchOutDataLength = 0;
            puchOutData = new byte[256];
            if (myPort == null)
            {
                // Without a port no bus traffic is possible, so the call stops here before the
                // authorization check.
                return ApciDef.ReturnCode.NoInit;
            }

            // A disabled feature is reported as MiscError, the same code every entry point uses
            // for its own flag.
            if (!Authorization.ENABLE_TEST_EXECUTE_TEST)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            var comStruct = pInComStruct;
            // SendRecieve counts attempts, not retries, so one is added to make the caller's value
            // the number of repeats after the first try: 2 becomes 3 attempts. 255 is left alone
            // because adding one would wrap the byte to 0, and SendRecieve makes no attempt at all
            // with 0.
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries = (byte) (comStruct.numberOfRetries + 1);
            }

            // Column 0 of the mode table sends this MID to the step-sequence helper instead of the
            // logged-in command path. On that path the test info and output buffer are not used.
            if (BModeForCodeList[mid, 0])
            {
                return WabcoExecuteTest(myPort, mid, comStruct, pInFingerPrintStruct, puchInData, uchInDataLength,
                    out puchResponseCode);
            }

            // 0x2F is the command byte for this operation; the sibling entry points use 0x2C, 0x2E
            // and 0x2D with the same framing and reply handling.
            return SendReceiveTestCommand(myLogin, myPort, myLog, 0x2F, mid, comStruct, pTestInfo, pInFingerPrintStruct,
                puchInData, uchInDataLength, out puchResponseCode, out puchOutData, out puchOutDataLength);
        }

        /// <summary>
        /// Fetches the result of an earlier test with command 0x2C and no input data. In code-0
        /// mode nothing is sent, and the call returns Success with response code 2 and zero length;
        /// code-0 test execution already reports its outcome through its own response code.
        /// </summary>
        internal static ApciDef.ReturnCode GetTestResult(
            Port myPort,
            Login myLogin,
            Log myLog,
            byte mid,
            ref ApciDef.ComProps pInComStruct,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            puchResponseCode = 2;
            puchOutDataLength = 0;
            puchOutData = new byte[256];
            // Same port and flag checks as ExecuteTest, each with its own authorization flag.
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_TEST_GET_TEST_RESULT)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            var comStruct = pInComStruct;
            // Same attempt-count adjustment as in ExecuteTest, with 255 left unchanged to avoid
            // wrapping to 0.
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries = (byte) (comStruct.numberOfRetries + 1);
            }

            // The test is inverted here compared with ExecuteTest. The normal path is the branch,
            // and the code-0 case falls through to the plain Success below.
            if (!BModeForCodeList[mid, 0])
            {
                return SendReceiveTestCommand(myLogin, myPort, myLog, 0x2C, mid, comStruct, pTestInfo,
                    pInFingerPrintStruct, null, 0, out puchResponseCode, out puchOutData, out puchOutDataLength);
            }

            // Reached only in code-0 mode. The outputs keep the defaults set at the top.
            return ApciDef.ReturnCode.Success;
        }

        /// <summary>
        /// Sends a raw data block with command 0x30 and returns the unit's reply data. There is no
        /// login and no test info or fingerprint. Input and output are both capped at 15 bytes.
        /// Column 200 of the mode table changes only the sender byte; column 0 has no effect here.
        /// It shares the execute-test authorization flag.
        /// </summary>
        internal static ApciDef.ReturnCode ExchangeData(
            Port myPort,
            Log myLog,
            byte mid,
            ref ApciDef.ComProps pInComStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            puchOutData = new byte[256];
            puchOutDataLength = 0;
            // Checked before the authorization flag, as in the other entry points.
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_TEST_EXECUTE_TEST)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // && binds tighter than ||, so this rejects a positive length with a null array, and
            // any length above 15 whatever the array holds. A zero length with a null array
            // passes, and the data append below is skipped.
            if (uchInDataLength > 0 && puchInData == null || uchInDataLength > 0xF)
            {
                return ApciDef.ReturnCode.InvalidParam;
            }

            // Sender byte, placed first in the frame and also given to the reply filters. It is
            // 0xAC normally and 0x6F when column 200 is set for this MID.
            byte from = 0xAC;
            if (BModeForCodeList[mid, 200])
            {
                from = 0x6F;
            }

            // The two filters differ only in the reply byte 0xF1 or 0xE2, the two values the
            // switch below handles.
            var filters = new[]
            {
                new MailboxFilter(mid, 0xFE, from, 0xF1, 0x270F), new MailboxFilter(mid, 0xFE, from, 0xE2, 0x270F)
            };

            // Frame layout shared by every normal-path request in this file: sender, 0xFE, MID,
            // count byte, command, then data. The count byte is the data length plus one for the
            // command byte, so 3 data bytes give a count of 4.
            var list = new List<byte>(new byte[]
            {
                from, 0xFE, mid, (byte) (uchInDataLength + 1), 0x30
            });
            if (uchInDataLength > 0)
            {
                // Only the first uchInDataLength bytes are appended, so the count byte matches
                // the bytes sent.
                list.AddRange(System.Linq.Enumerable.Take(puchInData, uchInDataLength));
            }

            // The request is built once; SendRecieve resends the same object as often as the
            // attempt count allows.
            var sendMessage = new J1587SendMessage(list.ToArray(), 1);
            // The attempt count is adjusted in a local byte with the same 255 guard as the other
            // entry points; the caller's struct is only read here.
            var numberOfRetries = pInComStruct.numberOfRetries;
            if (pInComStruct.numberOfRetries != 255)
            {
                numberOfRetries = (byte) (numberOfRetries + 1);
            }

            // Timeouts come straight from the caller's struct, and the locally adjusted count sets
            // the number of attempts.
            var returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                out var receiveMessage, numberOfRetries, filters);
            // Only a Success exchange has a reply to inspect. Busy, timeout and other port codes
            // pass straight through to the final return.
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                // Byte 4 of the reply is its command byte, in the same position as the command in
                // the request.
                switch (receiveMessage.Message[4])
                {
                    case 0xE2:
                        // The unit answered with 0xE2, which this method reports as
                        // MessageNotSupported without reading further.
                        return ApciDef.ReturnCode.MessageNotSupported;

                    case 0xF1:
                    {
                        // The reply must be exactly its count byte plus the four header bytes
                        // long. A count of 3 means a 7-byte reply: the command at index 4 and two
                        // data bytes at indices 5 and 6.
                        if (receiveMessage.Length != receiveMessage.Message[3] + 4)
                        {
                            return ApciDef.ReturnCode.InvalidData;
                        }

                        // One is taken off the count for the command byte, so a count of 3 yields
                        // 2 output bytes.
                        var outLength = receiveMessage.Message[3] - 1;
                        if (outLength > 0)
                        {
                            // Replies with more than 15 data bytes are refused, matching the cap
                            // on the input side, even though the output buffer has room for more.
                            if (outLength > 0xF)
                            {
                                return ApciDef.ReturnCode.MessageOutputLengthError;
                            }

                            // Copies the data that follows the five header bytes into the caller's
                            // buffer, starting at index 0.
                            System.Array.Copy(
                                System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(receiveMessage.Message, 5)),
                                puchOutData, outLength);
                        }

                        puchOutDataLength = (byte) outLength;
                        break;
                    }

                    default:
                        // Any other reply byte is logged with its value under a fixed tag and
                        // reported as General.
                        myLog.InsertUnexpectedError("M2079 C0001", receiveMessage.Message[4]);
                        return ApciDef.ReturnCode.General;
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Drives an output on the unit. Normal mode sends command 0x2E through
        /// SendReceiveTestCommand and returns the response code and data. Code-0 mode passes the
        /// input to its step helper, which sets only a response code, so the output length on that
        /// path is always 0.
        /// </summary>
        internal static ApciDef.ReturnCode ControlOutput(
            Port myPort,
            Login myLogin,
            Log myLog,
            byte mid,
            ref ApciDef.ComProps pInComStruct,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            puchResponseCode = 2;
            puchOutDataLength = 0;
            puchOutData = new byte[256];
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_TEST_CONTROL_OUTPUT)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // Same attempt-count adjustment as in ExecuteTest.
            var comStruct = pInComStruct;
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries = (byte) (comStruct.numberOfRetries + 1);
            }

            // As in GetTestResult, the normal path is the branch and the code-0 case follows
            // below.
            if (!BModeForCodeList[mid, 0])
            {
                return SendReceiveTestCommand(myLogin, myPort, myLog, 0x2E, mid, comStruct, pTestInfo, pInFingerPrintStruct,
                    puchInData, uchInDataLength, out puchResponseCode, out puchOutData, out puchOutDataLength);
            }

            puchOutDataLength = 0;
            // The code-0 helper gets neither login nor test info; it builds and sends its own
            // single request.
            return WabcoControlOutput(myPort, mid, comStruct, puchInData, uchInDataLength, out puchResponseCode);
        }

        /// <summary>
        /// Reads an input from the unit. Normal mode sends command 0x2D through
        /// SendReceiveTestCommand. Code-0 mode hands the input to its helper, which expects a
        /// single selector byte and returns 2 or 4 data bytes.
        /// </summary>
        internal static ApciDef.ReturnCode GetStatusInput(
            Port myPort,
            Login myLogin,
            Log myLog,
            byte mid,
            ref ApciDef.ComProps pInComStruct,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            puchResponseCode = 2;
            puchOutDataLength = 0;
            puchOutData = new byte[256];
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_TEST_GET_STATUS_INPUT)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // Same attempt-count adjustment as in ExecuteTest.
            var comStruct = pInComStruct;
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries = (byte) (comStruct.numberOfRetries + 1);
            }

            if (!BModeForCodeList[mid, 0])
            {
                return SendReceiveTestCommand(myLogin, myPort, myLog, 0x2D, mid, comStruct, pTestInfo, pInFingerPrintStruct,
                    puchInData, uchInDataLength, out puchResponseCode, out puchOutData, out puchOutDataLength);
            }

            // On the code-0 path the helper replaces all three outputs, including a fresh output
            // buffer.
            return WabcoGetStatusInput(myPort, mid, comStruct, puchInData, uchInDataLength, out puchResponseCode,
                out puchOutData, out puchOutDataLength);
        }

        /// <summary>
        /// Turns one mode flag on or off for a MID and a code. Any nonzero mode sets the flag, so 1
        /// and 255 both enable it. Codes 0 and 200, the only two columns the rest of this file
        /// reads, each need an extra authorization flag. Any other code is stored after the general
        /// check alone and changes nothing in the methods shown.
        /// </summary>
        internal static ApciDef.ReturnCode SetModeForCode(Port myPort, byte mid, byte code, byte mode)
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_SET_MODE_FOR_CODE)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // The switch has no default, so codes other than 0 and 200 fall out and are stored
            // without further checks.
            switch (code)
            {
                case 0:
                    // Code 0 selects the step-sequence path and has its own authorization flag.
                    if (!Authorization.ENABLE_APCI_CODE_WABCO)
                    {
                        return ApciDef.ReturnCode.MiscError;
                    }

                    break;

                case 200:
                    // Code 200 selects sender byte 0x6F and the level 7 login, under a separate
                    // authorization flag.
                    if (!Authorization.ENABLE_APCI_CODE_OFF_VEHICLE_TEST)
                    {
                        return ApciDef.ReturnCode.MiscError;
                    }

                    break;
            }

            // The write replaces any earlier setting for this pair, so calling again with mode 0
            // turns the flag back off.
            BModeForCodeList[mid, code] = mode != 0;
            return ApciDef.ReturnCode.Success;
        }

        /// <summary>
        /// Clears every flag for every MID, so all units go back to the normal path with sender
        /// 0xAC. It needs a port like the other entry points, although the port is used only for
        /// the null check.
        /// </summary>
        internal static ApciDef.ReturnCode ResetAllCodes(Port myPort)
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_RESET_ALL_CODES)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // Walks all 256 × 256 = 65,536 entries. The bounds match the array dimensions and the
            // full byte range of MID and code.
            for (var i = 0; i < 0x100; i++)
            {
                for (var j = 0; j < 0x100; j++)
                {
                    BModeForCodeList[i, j] = false;
                }
            }

            return ApciDef.ReturnCode.Success;
        }

        /// <summary>
        /// Logs in to the unit at level 6 with passwords from the test info, then sends command
        /// 0xA5 with no data. On reply byte 9 it clears Login's stored state for that MID and
        /// returns Success. The mode table is not read here, so the sender is always 0xAC and the
        /// login never uses level 7.
        /// </summary>
        internal static ApciDef.ReturnCode SoftReset(
            Port myPort,
            Login myLogin,
            Log myLog,
            byte mid,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            ref ApciDef.ComProps pInComStruct
        )
        {
            if (myPort == null)
            {
                return ApciDef.ReturnCode.NoInit;
            }

            if (!Authorization.ENABLE_SOFT_RESET)
            {
                return ApciDef.ReturnCode.MiscError;
            }

            // Same attempt-count adjustment as in ExecuteTest; this adjusted value drives the
            // reset exchange below.
            var comStruct = pInComStruct;
            if (comStruct.numberOfRetries != 255)
            {
                comStruct.numberOfRetries = (byte) (comStruct.numberOfRetries + 1);
            }

            // A buffer that fails the checks in GetPasswordsFromTestInfoStruct stops the call
            // before any bus traffic.
            if (GetPasswordsFromTestInfoStruct(pTestInfo, out var uchTestPWHigh, out var uchTestPWLow) == 1)
            {
                return ApciDef.ReturnCode.InvalidParam;
            }

            // The login must succeed before the reset request is sent; a failing login code is
            // returned unchanged.
            var returnCode = myLogin.LoginECU(mid, 6, 0, uchTestPWHigh, uchTestPWLow, comStruct, pInFingerPrintStruct,
                null);
            if (returnCode != ApciDef.ReturnCode.Success)
            {
                return returnCode;
            }

            // The two filters match reply byte 9 or 0xE2, the two values the switch below handles.
            var filters = new[]
            {
                new MailboxFilter(mid, 0xFE, 0xAC, 9, 0x270F), new MailboxFilter(mid, 0xFE, 0xAC, 0xE2, 0x270F)
            };
            // Count byte 1 covers only the command byte 0xA5, since no data follows.
            var sendMessage = new J1587SendMessage(new byte[]
            {
                0xAC, 0xFE, mid, 1, 0xA5
            }, 1);
            // Timeouts come from the caller's struct, and the attempt count comes from comStruct
            // as adjusted above.
            returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                out var receiveMessage, comStruct.numberOfRetries,
                filters);
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                switch (receiveMessage.Message[4])
                {
                    case 9:
                        // After the reply, the login record for this MID is cleared, and control
                        // falls through to return Success.
                        myLogin.ClearLoginState(mid);
                        break;

                    case 0xE2:
                        // 0xE2 is reported as MessageNotSupported, the same mapping the other
                        // commands use.
                        return ApciDef.ReturnCode.MessageNotSupported;

                    default:
                        // Any other reply byte is logged with its value and reported as General.
                        myLog.InsertUnexpectedError("M2037 C0001", receiveMessage.Message[4]);
                        return ApciDef.ReturnCode.General;
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Shared path for the four normal-mode test commands, uchPCMD being 0x2F, 0x2C, 0x2E or
        /// 0x2D from its callers. It logs in first, then sends one framed request and accepts a
        /// reply of 0xEA, which carries a response code and data, or 0xE2 for an unsupported
        /// command. Column 200 of the mode table picks both the login style and the sender byte.
        /// </summary>
        private static ApciDef.ReturnCode SendReceiveTestCommand(
            Login myLogin,
            Port myPort,
            Log myLog,
            byte uchPCMD,
            byte uchMID,
            ApciDef.ComProps pInComStruct,
            ApciDb.TestInfo pTestInfo,
            ApciDef.Fingerprint pInFingerPrintStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            puchOutData = new byte[256];
            // 0xFF is the response code for every path where no valid 0xEA reply was read. It
            // replaces the 2 preset by the callers, because the callers pass their own out
            // parameters straight through.
            puchResponseCode = 0xFF;
            puchOutDataLength = 0;
            ApciDef.ReturnCode returnCode;
            byte uchTestPWHigh;
            byte uchTestPWLow;
            // With column 200 set, the login uses level 7 and the first two buffer bytes as they
            // are, with no checks.
            if (BModeForCodeList[uchMID, 200])
            {
                uchTestPWHigh = pTestInfo.bBuffer[00];
                uchTestPWLow = pTestInfo.bBuffer[01];
                returnCode = myLogin.LoginECU(uchMID, 7, 0, uchTestPWHigh, uchTestPWLow, pInComStruct,
                    pInFingerPrintStruct, null);
            }
            else
            {
                // Otherwise the buffer must pass the checks in GetPasswordsFromTestInfoStruct, and
                // the login is at level 6.
                if (GetPasswordsFromTestInfoStruct(pTestInfo, out uchTestPWHigh, out uchTestPWLow) == 1)
                {
                    return ApciDef.ReturnCode.InvalidParam;
                }

                returnCode = myLogin.LoginECU(uchMID, 6, 0, uchTestPWHigh, uchTestPWLow, pInComStruct,
                    pInFingerPrintStruct, null);
            }

            // No command is sent unless the login succeeded; its failure code goes back to the
            // caller unchanged.
            if (returnCode != ApciDef.ReturnCode.Success)
            {
                return returnCode;
            }

            MailboxFilter[] filters;
            List<byte> list;
            // The mode flag is read again so the sender byte and filters match the login style
            // chosen above.
            if (BModeForCodeList[uchMID, 200])
            {
                // Filters for the 0x6F sender, matching reply byte 0xEA or 0xE2.
                filters = new[]
                {
                    new MailboxFilter(uchMID, 0xFE, 0x6F, 0xEA, 0x270F),
                    new MailboxFilter(uchMID, 0xFE, 0x6F, 0xE2, 0x270F)
                };
                list = new List<byte>(new byte[]
                {
                    0x6F,
                    0xFE,
                    uchMID,
                    (byte) (uchInDataLength + 1),
                    uchPCMD
                });
            }
            else
            {
                // Filters for the default 0xAC sender, with the same two reply bytes.
                filters = new[]
                {
                    new MailboxFilter(uchMID, 0xFE, 0xAC, 0xEA, 0x270F),
                    new MailboxFilter(uchMID, 0xFE, 0xAC, 0xE2, 0x270F)
                };
                list = new List<byte>(new byte[]
                {
                    0xAC,
                    0xFE,
                    uchMID,
                    (byte) (uchInDataLength + 1),
                    uchPCMD
                });
            }

            // Data is appended only for a nonzero length, so GetTestResult's null input is never
            // touched.
            if (uchInDataLength != 0)
            {
                list.AddRange(System.Linq.Enumerable.Take(puchInData, uchInDataLength));
            }

            var sendMessage = new J1587SendMessage(list.ToArray(), 1);
            // The attempt count here is the one already adjusted by the calling entry point.
            returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                out var receiveMessage, pInComStruct.numberOfRetries,
                System.Linq.Enumerable.ToArray(filters));
            // The outputs are reset again after the exchange, so every outcome other than a valid
            // 0xEA reply leaves response code 0xFF and zero length.
            puchResponseCode = 0xFF;
            puchOutDataLength = 0;
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                switch (receiveMessage.Message[4])
                {
                    case 0xE2:
                        return ApciDef.ReturnCode.MessageNotSupported;

                    case 0xEA:
                    {
                        // The reply must be its count plus four bytes long, and the count at least
                        // 2: one for the 0xEA byte and one for the response code. A count of 4
                        // means an 8-byte reply, with the response code at index 5 and two data
                        // bytes at indices 6 and 7.
                        if (receiveMessage.Length != receiveMessage.Message[3] + 4 || receiveMessage.Message[3] < 2)
                        {
                            return ApciDef.ReturnCode.InvalidData;
                        }

                        // The unit's own response code sits right after the reply command byte.
                        puchResponseCode = receiveMessage.Message[5];

                        // Copies count minus 2 bytes starting at index 6. The largest count, 255,
                        // gives 253 bytes, which fits the 256-byte buffer.
                        System.Array.Copy(
                            System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(receiveMessage.Message, 6)),
                            puchOutData, receiveMessage.Message[3] - 2);
                        puchOutDataLength = (byte) (receiveMessage.Message[3] - 2);
                        return ApciDef.ReturnCode.Success;
                    }

                    default:
                        // Unexpected reply bytes are logged under the same tag SoftReset uses and
                        // reported as General.
                        myLog.InsertUnexpectedError("M2037 C0001", receiveMessage.Message[4]);
                        return ApciDef.ReturnCode.General;
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Unpacks the two test password bytes from the first 20 bytes of the test info buffer and
        /// returns 0. It returns 1 with both bytes at 0 when the buffer fails either check. Each of
        /// the 20 bytes is first XORed with 0x86 into a scratch array, so the caller's buffer is
        /// not changed. The checks and the derivation then read only fixed positions of that
        /// scratch array. The buffer must hold at least 20 bytes, or Array.Copy throws.
        /// </summary>
        private static byte GetPasswordsFromTestInfoStruct(ApciDb.TestInfo pTestInfo, out byte uchTestPWHigh,
            out byte uchTestPWLow)
        {
            uchTestPWHigh = 0;
            uchTestPWLow = 0;
            var buffer = new byte[20];
            System.Array.Copy(pTestInfo.bBuffer, buffer, 20);
            for (var i = 0; i < 20; i++)
            {
                buffer[i] ^= 0x86;
            }

            // Position 4 must equal the XOR of positions 8, 13, 14, 2, 16, 11 and 5. The nested
            // byte casts do not change the result, because an XOR of two bytes never leaves the
            // byte range.
            if ((byte) ((byte) ((byte) ((byte) ((byte) ((byte) (buffer[8] ^ buffer[13]) ^
                                                        buffer[14]) ^ buffer[2]) ^
                                        buffer[16]) ^
                                buffer[11]) ^ buffer[5]) != buffer[4])
            {
                return 1;
            }

            // A second, independent check ties positions 7 and 2 together through a fixed value.
            if ((byte) (buffer[7] ^ buffer[2]) != 0x69)
            {
                return 1;
            }

            // The high byte is position 8 XORed with one constant and then with position 5. The
            // low byte is position 14 XORed with another constant and then with position 13.
            // Positions 5, 8, 13 and 14 also feed the check above, so changing any of them means
            // position 4 has to change too.
            uchTestPWHigh = buffer[8];
            uchTestPWHigh = (byte) (uchTestPWHigh ^ 0x2E);
            uchTestPWHigh = (byte) (uchTestPWHigh ^ buffer[5]);
            uchTestPWLow = buffer[14];
            uchTestPWLow = (byte) (uchTestPWLow ^ 0x56);
            uchTestPWLow = (byte) (uchTestPWLow ^ buffer[13]);
            return 0;
        }

        /// <summary>
        /// Code-0 test execution. The first input byte selects the test: 1 to 6 run the pulse
        /// sequence on one of six addresses, 10 runs an unlock sequence, and anything else is
        /// InvalidParam. Every valid selector requires exactly one input byte. Replies are judged
        /// by byte 3 alone: 4 lets the sequence go on, 5 ends it with response code 2 and Success,
        /// and any other value ends it with MessageOutputLengthError.
        /// </summary>
        private static ApciDef.ReturnCode WabcoExecuteTest(
            Port myPort,
            byte uchMID,
            ApciDef.ComProps pInComStruct,
            ApciDef.Fingerprint pInFingerPrintStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode
        )
        {
            // The first two fingerprint characters go out as single bytes in the seed request;
            // each char is cast, so only its low 8 bits are sent. The value must hold at least two
            // characters, and both are read even for selectors that never use them.
            var fingerprintFirst = (byte) pInFingerPrintStruct.value.ToCharArray()[0];
            var fingerprintSecond = (byte) pInFingerPrintStruct.value.ToCharArray()[1];
            var seedRequest = 0x22;
            var keyOffset = 0xE1;
            puchResponseCode = 2;
            // puchInData must hold at least one byte. Selector 1 maps to address 1, 2 to 0x10, 3
            // to 2, 4 to 0x20, 5 to 4 and 6 to 0x40. The code-0 output control uses the same
            // mapping.
            switch (puchInData[0])
            {
                case 1:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 1);

                case 2:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 0x10);

                case 3:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 2);

                case 4:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 0x20);

                case 5:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 4);

                case 6:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    return WabcoPulseProgram(myPort, uchMID, pInComStruct, out puchResponseCode, 0x40);

                // Selector 10 runs three exchanges in order: seed request, key, then a final
                // request. One filter and one message object serve all three, with MessageData
                // replaced between steps.
                case 10:
                {
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    var filter = new MailboxFilter(uchMID, 0xFE, 0xAC,
                        0x270F, 0x270F);
                    // Seed request: byte 3 is 7 and byte 4 is 0x22, followed by the two
                    // fingerprint bytes.
                    var message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        7,
                        (byte) seedRequest,
                        fingerprintFirst,
                        fingerprintSecond
                    }, 1);
                    var returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out var response, pInComStruct.numberOfRetries,
                            filter);
                    byte seedLow;
                    byte seedHigh;
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        // A reply whose byte 3 is 7 carries the seed, with the low byte at index 4
                        // and the high byte at index 5. A reply of 5 ends the test with response
                        // code 2.
                        if (response.Message[3] == 7)
                        {
                            seedLow = response.Message[4];
                            seedHigh = response.Message[5];
                        }
                        else
                        {
                            if (response.Message[3] == 5)
                            {
                                puchResponseCode = 2;
                                return ApciDef.ReturnCode.Success;
                            }

                            return ApciDef.ReturnCode.MessageOutputLengthError;
                        }
                    }
                    else
                    {
                        return returnCode;
                    }

                    // The key is computed in int arithmetic and cut to 16 bits. Seed 0 gives 65521
                    // × 225 = 14,742,225, whose low 16 bits are 0xF2D1, so keyLow is 0xD1 and
                    // keyHigh 0xF2. Overflow wraps outside a checked context and only the low 16
                    // bits are kept, so large seeds give the same bits. A negative short keeps its
                    // bit pattern through the masks below.
                    var seed = (short) ((seedHigh * 0x100) + seedLow);
                    var key = (short) ((65521 * (seed + keyOffset)) ^ seed);
                    var keyLow = (byte) (key & 0xFF);
                    var keyHigh = (byte) ((key & 0xFF00) >> 8);
                    // The key goes out low byte first with byte 3 set to 6. A reply of 4 is
                    // required before the final step.
                    message.MessageData = new byte[]
                    {
                        0xAC, 0xFE, uchMID, 6, keyLow, keyHigh
                    };
                    returnCode = SendRecieve(myPort, message, pInComStruct.sendTimeout,
                        pInComStruct.receiveTimeout, out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] != 4)
                        {
                            if (response.Message[3] == 5)
                            {
                                puchResponseCode = 2;
                                return ApciDef.ReturnCode.Success;
                            }

                            return ApciDef.ReturnCode.MessageOutputLengthError;
                        }
                    }
                    else
                    {
                        return returnCode;
                    }

                    // Final request, with byte 3 0x23 and byte 4 0x2A. A reply of 4 completes the
                    // test with response code 3, and a reply of 5 gives response code 2.
                    message.MessageData = new byte[]
                    {
                        0xAC, 0xFE, uchMID, 0x23, 0x2A
                    };
                    returnCode = SendRecieve(myPort, message, pInComStruct.sendTimeout,
                        pInComStruct.receiveTimeout, out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 4)
                        {
                            puchResponseCode = 3;
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;
                }

                default:
                    return ApciDef.ReturnCode.InvalidParam;
            }
        }

        /// <summary>
        /// Runs a fixed timed sequence on one address; each request has byte 3 0x22, the address
        /// and two value bytes. Order: (0, 0x11) once, (0, 0) eight times, (0, 0xFF) four times,
        /// (0, 0) four times, (0x11, 0) once, (0, 0) eight times, 26 exchanges in all. Each reply
        /// needs byte 3 equal to 4. A 5 stops with response code 2 and Success, any other value
        /// stops with MessageOutputLengthError, and port failures return their own code.
        /// </summary>
        private static ApciDef.ReturnCode WabcoPulseProgram(
            Port myPort,
            byte uchMID,
            ApciDef.ComProps pInComStruct,
            out byte puchResponseCode,
            byte uchAddress
        )
        {
            puchResponseCode = 2;
            var filter = new MailboxFilter(uchMID, 0xFE, 0xAC, 0x270F,
                0x270F);
            var sendMessage = new J1587SendMessage(new byte[]
            {
                0xAC,
                0xFE,
                uchMID,
                0x22,
                uchAddress,
                0,
                0x11
            }, 1);
            var returnCode =
                SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out var message, pInComStruct.numberOfRetries, filter);
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                if (message.Message[3] != 4)
                {
                    if (message.Message[3] == 5)
                    {
                        puchResponseCode = 2;
                        return ApciDef.ReturnCode.Success;
                    }

                    return ApciDef.ReturnCode.MessageOutputLengthError;
                }
            }
            else
            {
                return returnCode;
            }

            // Each repeated step sleeps 500 ms after an accepted reply, so the 24 repeated
            // exchanges add at least 12 seconds on top of bus time. The calling thread is blocked
            // throughout.
            sendMessage.MessageData = new byte[]
            {
                0xAC, 0xFE, uchMID, 0x22, uchAddress, 0, 0
            };
            for (var i = 0; i < 8; i++)
            {
                returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out message, pInComStruct.numberOfRetries, filter);
                if (returnCode == ApciDef.ReturnCode.Success)
                {
                    if (message.Message[3] != 4)
                    {
                        if (message.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    // The sleep follows only a reply of 4; a 5 or any other value returns before
                    // it.
                    Thread.Sleep(500);
                }
                else
                {
                    return returnCode;
                }
            }

            // Value pair (0, 0xFF), repeated four times under the same reply rules.
            sendMessage.MessageData = new byte[]
            {
                0xAC, 0xFE, uchMID, 0x22, uchAddress, 0, 0xFF
            };
            for (var j = 0; j < 4; j++)
            {
                returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out message, pInComStruct.numberOfRetries, filter);
                if (returnCode == ApciDef.ReturnCode.Success)
                {
                    if (message.Message[3] != 4)
                    {
                        if (message.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    Thread.Sleep(500);
                }
                else
                {
                    return returnCode;
                }
            }

            // Back to (0, 0) for four more timed exchanges.
            sendMessage.MessageData = new byte[]
            {
                0xAC, 0xFE, uchMID, 0x22, uchAddress, 0, 0
            };
            for (var k = 0; k < 4; k++)
            {
                returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out message, pInComStruct.numberOfRetries, filter);
                if (returnCode == ApciDef.ReturnCode.Success)
                {
                    if (message.Message[3] != 4)
                    {
                        if (message.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    Thread.Sleep(500);
                }
                else
                {
                    return returnCode;
                }
            }

            // Single (0x11, 0) step with no sleep, mirroring the opening (0, 0x11).
            sendMessage.MessageData = new byte[]
            {
                0xAC,
                0xFE,
                uchMID,
                0x22,
                uchAddress,
                0x11,
                0
            };
            returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                out message, pInComStruct.numberOfRetries, filter);
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                if (message.Message[3] != 4)
                {
                    if (message.Message[3] == 5)
                    {
                        puchResponseCode = 2;
                        return ApciDef.ReturnCode.Success;
                    }

                    return ApciDef.ReturnCode.MessageOutputLengthError;
                }
            }
            else
            {
                return returnCode;
            }

            // Closing eight (0, 0) exchanges, timed like the first run of them.
            sendMessage.MessageData = new byte[]
            {
                0xAC, 0xFE, uchMID, 0x22, uchAddress, 0, 0
            };
            for (var m = 0; m < 8; m++)
            {
                returnCode = SendRecieve(myPort, sendMessage, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out message, pInComStruct.numberOfRetries, filter);
                if (returnCode == ApciDef.ReturnCode.Success)
                {
                    if (message.Message[3] != 4)
                    {
                        if (message.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    Thread.Sleep(500);
                }
                else
                {
                    return returnCode;
                }
            }

            // Reached only after all 26 replies had byte 3 equal to 4.
            puchResponseCode = 3;
            return ApciDef.ReturnCode.Success;
        }

        /// <summary>
        /// Code-0 output control. It builds one request from the selector in the first input byte,
        /// sends it, and maps the reply's byte 3 to response code 3 for 4 or 2 for 5. The required
        /// input length depends on the selector: 3 for selectors 1 to 6, 2 for 20, 40 and 50, and 1
        /// for 21, 30, 31 and 32. An unknown selector returns Success with response code 1 and
        /// sends nothing.
        /// </summary>
        private static ApciDef.ReturnCode WabcoControlOutput(
            Port myPort,
            byte uchMID,
            ApciDef.ComProps pInComStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode
        )
        {
            puchResponseCode = 2;
            J1587SendMessage message;
            byte uchAddress;
            var list = new List<byte>();
            switch (puchInData[0])
            {
                // Selectors 1 to 6 copy input bytes 1 and 2 as the two value bytes. For example,
                // input {3, 0x10, 0x20} sends 0xAC, 0xFE, MID, 0x22, 2, 0x10, 0x20.
                case 1:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 1;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 2:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 0x10;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 3:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 2;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 4:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 0x20;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 5:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 4;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 6:
                    if (uchInDataLength != 3)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 0x40;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress
                    });
                    list.AddRange(System.Linq.Enumerable.Take(System.Linq.Enumerable.Skip(puchInData, 1), 2));
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 20:
                    // Selector 20 uses address 0x80, with input byte 1 as the first value and 0 as
                    // the second.
                    if (uchInDataLength != 2)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 0x80;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress,
                        puchInData[1],
                        0
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 21:
                    // Selector 21 takes no argument and sends address 0xA2 with both values 0.
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    uchAddress = 0xA2;
                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x22,
                        uchAddress,
                        0,
                        0
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 30:
                    // Selectors 30, 31 and 32 send byte 3 0x21 instead of 0x22. Their first value
                    // is fixed at 0, 100 or 0x65, and the second is 0.
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x21,
                        0,
                        0
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 31:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x21,
                        100,
                        0
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 32:
                    if (uchInDataLength != 1)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x21,
                        0x65,
                        0
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 40:
                    // Selectors 40 and 50 send byte 3 0x27 and 0x26 respectively, with input byte
                    // 1 as the only value.
                    if (uchInDataLength != 2)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x27,
                        puchInData[1]
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                case 50:
                    if (uchInDataLength != 2)
                    {
                        return ApciDef.ReturnCode.InvalidParam;
                    }

                    list.AddRange(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x26,
                        puchInData[1]
                    });
                    message = new J1587SendMessage(list.ToArray(), 1);
                    break;

                default:
                    // A Success return alone does not show that anything was sent; response code 1
                    // marks a selector with no case.
                    puchResponseCode = 1;
                    return ApciDef.ReturnCode.Success;
            }

            var filter = new MailboxFilter(uchMID, 0xFE, 0xAC, 0x270F,
                0x270F);
            var returnCode =
                SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                    out var response, pInComStruct.numberOfRetries, filter);
            if (returnCode == ApciDef.ReturnCode.Success)
            {
                // Byte 3 of 4 gives response code 3 and byte 3 of 5 gives 2, the same reading as
                // the step sequences.
                if (response.Message[3] == 4)
                {
                    puchResponseCode = 3;
                    return ApciDef.ReturnCode.Success;
                }

                if (response.Message[3] == 5)
                {
                    puchResponseCode = 2;
                    return ApciDef.ReturnCode.Success;
                }

                // Any other byte 3 value is reported as MessageOutputLengthError, with the
                // response code left at 2.
                return ApciDef.ReturnCode.MessageOutputLengthError;
            }

            return returnCode;
        }

        /// <summary>
        /// Code-0 input read; exactly one selector byte picks a request. Selector 30 sends byte 3 8
        /// with no payload and expects an 8-byte reply whose byte 3 is also 8, returning bytes 4 to
        /// 7. Every other listed selector sends byte 3 0x16 with a one-byte index and a 0, and
        /// expects a 6-byte reply with byte 3 0x16, returning bytes 4 and 5. A reply with byte 3 5
        /// gives response code 2, and an unlisted selector sends nothing and returns response code
        /// 1.
        /// </summary>
        private static ApciDef.ReturnCode WabcoGetStatusInput(
            Port myPort,
            byte uchMID,
            ApciDef.ComProps pInComStruct,
            byte[] puchInData,
            byte uchInDataLength,
            out byte puchResponseCode,
            out byte[] puchOutData,
            out byte puchOutDataLength
        )
        {
            var filter = new MailboxFilter(uchMID, 0xFE, 0xAC, 0x270F,
                0x270F);
            puchResponseCode = 0;
            puchOutData = new byte[256];
            puchOutDataLength = 0;
            // The length is checked before the selector is read, so a wrong length never touches
            // puchInData. This path sets response code 2 and returns InvalidParam.
            if (uchInDataLength != 1)
            {
                puchResponseCode = 2;
                puchOutDataLength = 0;
                puchOutData[0] = 0;
                return ApciDef.ReturnCode.InvalidParam;
            }

            J1587SendMessage message;
            ApciDef.ReturnCode returnCode;
            J1587ReceiveMessage response;

            switch (puchInData[0])
            {
                // Selector 30 sends a 4-byte request with no index byte. Success needs both byte 3
                // equal to 8 and a total length of 8, which gives 4 output bytes.
                case 30:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        8
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        // The length check guards the reads at indices 4 to 7. A byte 3 of 8 on a
                        // shorter reply falls through to the check for 5 and then to
                        // MessageOutputLengthError.
                        if (response.Message[3] == 8 && response.Length == 8)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 4;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            puchOutData[2] = response.Message[6];
                            puchOutData[3] = response.Message[7];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                // Selectors 0 to 6 send index bytes 0x1C, 0x10, 0x12, 0x14, 0x16, 0x18 and 0x1A in
                // that order. The reply handling is the same in every case.
                case 0:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC, 0xFE, uchMID, 0x16, 0x1C, 0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        // Byte 3 must echo 0x16 and the reply must be exactly 6 bytes long, so the
                        // two output bytes at indices 4 and 5 are present.
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 1:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC, 0xFE, uchMID, 0x16, 0x10, 0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 2:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x12,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 3:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        20,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 4:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x16,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 5:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        24,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 6:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x1A,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                // Selectors 10 to 16 send index bytes 0x0C, 0x20, 0x22, 0x24, 0x26, 0x28 and 0x2A
                // in that order, with the same reply handling.
                case 10:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC, 0xFE, uchMID, 0x16, 12, 0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 11:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x20,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 12:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x22,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 13:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x24,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 14:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x26,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 15:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        40,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                case 16:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        0x2A,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;

                // Selector 20 sends index byte 4.
                case 20:
                    message = new J1587SendMessage(new byte[]
                    {
                        0xAC,
                        0xFE,
                        uchMID,
                        0x16,
                        4,
                        0
                    }, 1);
                    returnCode =
                        SendRecieve(myPort, message, pInComStruct.sendTimeout, pInComStruct.receiveTimeout,
                            out response, pInComStruct.numberOfRetries, filter);
                    if (returnCode == ApciDef.ReturnCode.Success)
                    {
                        if (response.Message[3] == 0x16 && response.Length == 6)
                        {
                            puchResponseCode = 3;
                            puchOutDataLength = 2;
                            puchOutData[0] = response.Message[4];
                            puchOutData[1] = response.Message[5];
                            return ApciDef.ReturnCode.Success;
                        }

                        if (response.Message[3] == 5)
                        {
                            puchResponseCode = 2;
                            return ApciDef.ReturnCode.Success;
                        }

                        return ApciDef.ReturnCode.MessageOutputLengthError;
                    }

                    return returnCode;
            }

            // Reached only by selectors with no case. Nothing is sent, and the call returns
            // Success with response code 1 and zero length.
            puchResponseCode = 1;
            return ApciDef.ReturnCode.Success;
        }

        /// <summary>
        /// Repeats one send-and-receive on the port while it reports ComIsBusy or Timeout, with at
        /// most numberOfRetries calls in all. Any other code, Success or an error, ends the loop at
        /// once. With 3, two timeouts followed by Success make three calls and return Success,
        /// while three timeouts return Timeout.
        /// </summary>
        private static ApciDef.ReturnCode SendRecieve(
            Port myPort,
            J1587SendMessage sendMessage,
            uint sendTimeout,
            uint receiveTimeout,
            out J1587ReceiveMessage receiveMessage,
            byte numberOfRetries,
            params MailboxFilter[] filters
        )
        {
            // A blank reply is assigned first, so the out parameter is set even when no attempt is
            // made.
            receiveMessage = new J1587ReceiveMessage();
            // Starting as if busy forces the loop body to run, so a count of 1 gives exactly one
            // attempt.
            var returnCode = ApciDef.ReturnCode.ComIsBusy;
            while (returnCode == ApciDef.ReturnCode.ComIsBusy || returnCode == ApciDef.ReturnCode.Timeout)
            {
                // With the count used up, the last port code is returned; a count of 0 on entry
                // returns ComIsBusy without sending anything.
                if (numberOfRetries == 0)
                {
                    return returnCode;
                }

                numberOfRetries = (byte) (numberOfRetries - 1);
                // The filter count is passed as a byte next to the array; every caller here passes
                // one or two filters.
                returnCode = myPort.SendReceive(sendMessage, sendTimeout, filters, (byte) filters.Length,
                    receiveTimeout, out receiveMessage);
            }

            return returnCode;
        }
    }
}
