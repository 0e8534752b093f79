/*
 * Reads one diagnostic parameter from a control unit and turns its reply bytes into a value. The
 * public entry points check authorization and format, then ReadPid or ReadPpid builds a request
 * frame and sends it through the port with retries. The reply must echo the requested identifier,
 * and its data bytes are cut out by a length rule tied to the identifier's low byte.
 * GetValueAccordingToFormat then writes the result into the caller's double array or
 * StringBuilder. Every slice is first checked with IsWithinResponse, and the class keeps no state
 * between calls.
 */
namespace Torronix.ApciPlus.ApciWrapper.ApciPortedHandlers;

using System;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Utilities;
using static ApciDef;
using ApciDb;
using static ParameterHandler;

internal static class PidHandler
{
    /// <summary>
    /// Accepts only formats 0 and 2, so a string parameter is refused with ERR_PID_NUMERIC before
    /// any traffic is sent.
    /// </summary>
    internal static ReturnCode ReadNumericPid(Port MyPort, Log MyLog, byte mid, PIDStruct pPIDStruct, ComProps comStruct, double[] dValue)
    {
        if (!Authorization.ENABLE_READ_NUMERIC_PID) return ReturnCode.NOT_AUTHORIZED;
        if (pPIDStruct.bFormat != 0 && pPIDStruct.bFormat != 2) return ReturnCode.ERR_PID_NUMERIC;
        return ReadPid(MyPort, MyLog, NumOrStr.Numeric, mid, pPIDStruct, comStruct, dValue, null, out _);
    }

    /// <summary>
    /// The out length is set to zero first, so it is defined even when the call is refused.
    /// </summary>
    internal static ReturnCode ReadStringPid(Port MyPort, Log MyLog, byte mid, PIDStruct pPIDStruct, ComProps comStruct, System.Text.StringBuilder value, out byte length)
    {
        length = 0;
        if (!Authorization.ENABLE_READ_STRING_PID) return ReturnCode.NOT_AUTHORIZED;
        if (pPIDStruct.bFormat != 1) return ReturnCode.ERR_PID_NUMERIC;
        return ReadPid(MyPort, MyLog, NumOrStr.String, mid, pPIDStruct, comStruct, null, value, out length);
    }

    internal static ReturnCode ReadPid(Port MyPort, Log MyLog, NumOrStr readType, byte mid, PIDStruct pPIDStruct, ComProps comStruct, double[] dValue, System.Text.StringBuilder value, out byte length)
    {
        length = 0;

        if (MyPort == null) return ReturnCode.NOT_CONNECTED;
        ComProps pComStruct = comStruct;

        // The count is raised by one so that it counts retries after the first attempt; 255 is
        // left alone because adding one would wrap the byte to 0 and skip the send loop. Example:
        // numberOfRetries 2 gives up to three sends.
        if (pComStruct.numberOfRetries != 255)
            pComStruct.numberOfRetries++;

        // Splits the number into a page and a low byte. Example: 300 gives MsbPid 2 and LsbPid 44,
        // while numbers of 512 or more give page 3 or higher and are refused below.
        byte MsbPid = (byte)(pPIDStruct.sPIDNumber / 256 + 1);
        byte LsbPid = (byte)(pPIDStruct.sPIDNumber - 256 * (MsbPid - 1));

        J1587SendMessage J1587Data;
        switch (MsbPid)
        {
            case 1:
                J1587Data = new J1587SendMessage(new[] { (byte)0xAC, (byte)0x80, LsbPid, mid }, 1);
                break;
            case 2:
                // A page 2 request adds a 0xFF byte before the low byte, and the reply must echo
                // it.
                J1587Data = new J1587SendMessage(new[] { (byte)0xAC, (byte)0xFF, (byte)0x80, LsbPid, mid }, 1);
                break;
            default:
                return ReturnCode.ERR_PID_NUMERIC;
        }

        byte rty = pComStruct.numberOfRetries;
        MailboxFilter mailboxFilter = new(mid, (ushort)pPIDStruct.sPIDNumber, 0x270F, 0x270F, 0x270F);
        var ret = ReturnCode.TIMEOUT;
        J1587ReceiveMessage J1587Response = null;
        // Only TIMEOUT and NAK lead to another send. Any other code, OK included, ends the loop at
        // once. If the retries run out, the last TIMEOUT or NAK is returned.
        while ((ret == ReturnCode.TIMEOUT || ret == ReturnCode.NAK) && rty > 0)
        {
            ret = MyPort.SendReceive(J1587Data, pComStruct.sendTimeout, mailboxFilter, pComStruct.receiveTimeout, out J1587Response);
            rty--;
        }
        if (ret != ReturnCode.OK)
        {
            return ret;
        }

        switch (MsbPid)
        {
            case 1:
                if (J1587Response.Message[1] != LsbPid)
                {
                    var s = readType == NumOrStr.Numeric ? "M2020 C0003" : "M2021 C0003";
                    MyLog.InsertUnexpectedError(s, J1587Response.Message[1]);
                    return ReturnCode.ERR;
                }
                break;
            // For page 2 the reply must hold 0xFF at index 1 and the low byte at index 2.
            case 2:
                if (J1587Response.Message[1] != 0xFF || J1587Response.Message[2] != LsbPid)
                {
                    var s = readType == NumOrStr.Numeric ? "M2020 C0004" : "M2021 C0004";
                    MyLog.InsertUnexpectedError(s, J1587Response.Message[1], J1587Response.Message[2]);
                    return ReturnCode.ERR;
                }
                // Removes the 0xFF byte so that page 2 replies use the page 1 layout. Example: [x,
                // FF, 44, 2A] becomes [x, 44, 2A] with Length reduced by one.
                for (int i = 2; i < J1587Response.Length; i++)
                    J1587Response.Message[i - 1] = J1587Response.Message[i];
                J1587Response.Length = (byte)(J1587Response.Length - 1);
                break;
        }

        // The low byte sets the data size. Values 0 to 127 carry one byte and 128 to 191 carry
        // two, both starting at index 2. From 192 on, the size is read from index 2 and the data
        // starts at index 3; for example, a size of 5 copies indexes 3 to 7.
        byte cnt = 2;
        if (LsbPid <= 127)
        {
            length = 1;
        }
        else if (LsbPid <= 191)
        {
            length = 2;
        }
        else
        {
            cnt = 3;
            length = J1587Response.Message[2];
        }

        // Rejects a reply that is too short for the size it declares, so the copy below cannot run
        // past the message.
        if (!IsWithinResponse(J1587Response, cnt, length))
        {
            return ReturnCode.ERR;
        }

        byte[] reportedData = new byte[length];
        Array.Copy(J1587Response.Message, cnt, reportedData, 0, length);

        return GetValueAccordingToFormat(new(pPIDStruct), dValue, value, reportedData);
    }

    internal static ReturnCode ReadNumericPpid(Port MyPort, Log MyLog, byte mid, PPIDStruct pPPIDStruct, ComProps comStruct, double[] dValue)
    {
        if (!Authorization.ENABLE_READ_NUMERIC_PPID) return ReturnCode.NOT_AUTHORIZED;
        if (pPPIDStruct.bFormat != 0 && pPPIDStruct.bFormat != 2) return ReturnCode.ERR_PID_NUMERIC;
        return ReadPpid(MyPort, MyLog, NumOrStr.Numeric, mid, pPPIDStruct, comStruct, dValue, null, out _);
    }

    internal static ReturnCode ReadStringPpid(Port MyPort, Log MyLog, byte mid, PPIDStruct pPPIDStruct, ComProps comStruct, System.Text.StringBuilder value, out byte length)
    {
        length = 0;
        if (!Authorization.ENABLE_READ_STRING_PPID) return ReturnCode.NOT_AUTHORIZED;
        if (pPPIDStruct.bFormat != 1) return ReturnCode.ERR_PID_NUMERIC;
        return ReadPpid(MyPort, MyLog, NumOrStr.String, mid, pPPIDStruct, comStruct, null, value, out length);
    }

    /// <summary>
    /// Follows the same flow as ReadPid, but the request carries a page byte chosen from the table
    /// below, which allows up to eight pages of 256 numbers.
    /// </summary>
    internal static ReturnCode ReadPpid(Port MyPort, Log MyLog, NumOrStr readType, byte mid, PPIDStruct pPPIDStruct, ComProps comStruct, double[] dValue, System.Text.StringBuilder value, out byte length)
    {
        length = 0;

        if (MyPort == null) return ReturnCode.NOT_CONNECTED;
        ComProps pComStruct = comStruct;

        if (pComStruct.numberOfRetries != 255)
            pComStruct.numberOfRetries++;

        // Example: 600 gives page 3 and low byte 88, so 0xD2 is sent; numbers of 2048 or more fall
        // to the default case.
        byte MsbPpid = (byte)(pPPIDStruct.sPPIDNumber / 256 + 1);
        byte LsbPpid = (byte)(pPPIDStruct.sPPIDNumber - 256 * (MsbPpid - 1));

        byte myMsbPpid;
        switch (MsbPpid)
        {
            case 1:
                myMsbPpid = 0xD4;
                break;
            case 2:
                myMsbPpid = 0xD3;
                break;
            case 3:
                myMsbPpid = 0xD2;
                break;
            case 4:
                myMsbPpid = 0xDE;
                break;
            case 5:
                myMsbPpid = 0xF5;
                break;
            case 6:
                myMsbPpid = 0xF6;
                break;
            case 7:
                myMsbPpid = 0xF7;
                break;
            case 8:
                myMsbPpid = 0xF8;
                break;
            default:
                return ReturnCode.ERR_PID_NUMERIC;
        }

        // The filter gets the page byte and the full number so that the port can match the reply
        // to this request.
        MailboxFilter mailboxFilter = new(mid, 0xFE, 0x270F, myMsbPpid, (ushort)pPPIDStruct.sPPIDNumber);

        var J1587Data = new J1587SendMessage(new[] { (byte)0xAC, (byte)0xFE, mid, (byte)0x04, myMsbPpid, (byte)0x80, LsbPpid, mid }, 1);

        byte rty = pComStruct.numberOfRetries;
        J1587ReceiveMessage J1587Response = null;
        var ret = ReturnCode.TIMEOUT;
        while ((ret == ReturnCode.TIMEOUT || ret == ReturnCode.NAK) && rty > 0)
        {
            ret = MyPort.SendReceive(J1587Data, pComStruct.sendTimeout, mailboxFilter, pComStruct.receiveTimeout, out J1587Response);
            rty--;
        }

        if (ret != ReturnCode.OK)
        {
            return ret;
        }

        // The reply must echo the page byte at index 4 and the low byte at index 5. Data starts at
        // index 6, or at index 7 when a size byte sits at index 6.
        if (J1587Response.Message[4] == myMsbPpid && J1587Response.Message[5] == LsbPpid)
        {
            byte cnt = 6;
            if (LsbPpid <= 127)
            {
                length = 1;
            }
            else if (LsbPpid <= 191)
            {
                length = 2;
            }
            else if (LsbPpid < 254)
            {
                cnt = 7;
                length = J1587Response.Message[6];
            }
            else
            {
                return ReturnCode.ERR_PID_NUMERIC;
            }

            if (!IsWithinResponse(J1587Response, cnt, length))
            {
                return ReturnCode.ERR;
            }

            byte[] reportedData = new byte[length];
            Array.Copy(J1587Response.Message, cnt, reportedData, 0, length);

            return GetValueAccordingToFormat(new(pPPIDStruct), dValue, value, reportedData);
        }
        else
        {
            var msg = readType == NumOrStr.Numeric ? "M2022 C0001" : "M2023 C0001";
            MyLog.InsertUnexpectedError(msg, J1587Response.Message[4], J1587Response.Message[5]);
            return ReturnCode.ERR;
        }
    }

    /// <summary>
    /// Format 2 returns raw bytes as [count, b0, b1, ...]. For example, 3 bytes need at least 4
    /// slots and fill them with [3, b0, b1, b2]. Format 1 appends the bytes as Latin-1 text. Any
    /// other format reads a 1, 2 or 4 byte integer and rejects every other size.
    /// </summary>
    internal static ReturnCode GetValueAccordingToFormat(ConversionDefinition def, double[] dValue, System.Text.StringBuilder value, byte[] data)
    {
        if (def.Format == 2)
        {
            if (dValue == null || dValue.Length < data.Length + 1)
            {
                return ReturnCode.ERR_PID_NUMERIC;
            }

            dValue[0] = data.Length;
            for (var i = 0; i < data.Length; i++)
            {
                dValue[i + 1] = data[i];
            }

            return ReturnCode.OK;
        }

        if (def.Format == 1)
        {
            value.Append(data.ToLatin1String());
            return ReturnCode.OK;
        }

        switch (data.Length)
        {
            case 1:
                dValue[0] = def.IsSigned ? (sbyte)data[0] : data[0];
                break;
            case 2:
                // BitConverter follows the machine's byte order, so on little-endian hardware the
                // first byte received is the low byte.
                dValue[0] = def.IsSigned ? BitConverter.ToInt16(data, 0) : BitConverter.ToUInt16(data, 0);
                break;
            case 4:
                dValue[0] = def.IsSigned ? BitConverter.ToInt32(data, 0) : BitConverter.ToUInt32(data, 0);
                break;
            default:
                return ReturnCode.ERR_PID_NUMERIC;
        }

        // Scaling runs in this order: add PreOffset, multiply by Resolution, add Offset. Example:
        // raw 100 with PreOffset 0, Resolution 0.5 and Offset -10 gives 40, which becomes 0.025
        // when inverted.
        dValue[0] += def.PreOffset;
        dValue[0] *= def.Resolution;
        dValue[0] += def.Offset;
        // Zero is not inverted, so the result stays 0 rather than becoming infinity.
        if (def.IsInverted && dValue[0] != 0)
        {
            dValue[0] = 1 / dValue[0];
        }

        return ReturnCode.OK;
    }

    private static bool IsWithinResponse(J1587ReceiveMessage response, int start, int count)
    {
        int end = start + count;
        // Checks both the reported Length and the real array size, since the shifted page 2 reply
        // can make them differ.
        return response.Message != null && end <= response.Length && end <= response.Message.Length;
    }

    /// <summary>
    /// Programming a PPID value is not part of the managed driver: it gets no port to send the
    /// request on.
    /// </summary>
    internal static ReturnCode ProgramNumericPpid(byte mid, PPIDStruct ppidStruct, byte numberOfBytes, double[] value, ref ComProps comStruct)
    {
        return ReturnCode.ERR_FCT_NOT_SUPPORTED;
    }

    internal static ReturnCode ProgramStringPpid(byte mid, PPIDStruct ppidStruct, System.Text.StringBuilder value, byte length, ref ComProps comStruct)
    {
        return ReturnCode.ERR_FCT_NOT_SUPPORTED;
    }
}
