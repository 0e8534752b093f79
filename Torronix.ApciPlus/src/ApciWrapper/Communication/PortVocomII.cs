/*
 * Drives another adapter type over RP1210 with the same key-control handling as Port88890020,
 * differing only in the command frame: the IOCTL starts with DRIVER_SET_KEYON twice, is seven
 * bytes long, and its send length is taken from the array. The constructor adds nothing to the
 * base, so unlike Port88890020 it neither sets the polling interval nor leaves EOL mode. Answer
 * codes map to return codes exactly as in that adapter, including the same internal-error module
 * labels. The DSR reason is reported under this class's own provider number.
 */
using System.Text;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    using System;
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// RP1210 interface to TORRONIX-Diamond and Premium 
    /// </summary>
    internal class PortVocomII : PortTorronixAdapterBase
    {
        #region Constructor

        /// <summary>
        /// Constructor for the Torronix VOCOM. Handles communication with the driver.
        /// Methods are added for keyStatus and other things that the normal RP1210
        /// driver do not implement.
        /// </summary>
        public PortVocomII(IConnection connection, StringBuilder pszRP1210DllVersion, StringBuilder pszRP1210APIVersion, StringBuilder pszCurrentFWVersion, StringBuilder pszRecommendedFWVersion, out ApciDef.ReturnCode uchRet)
            : base(connection, pszRP1210DllVersion, pszRP1210APIVersion, pszCurrentFWVersion, pszRecommendedFWVersion, out uchRet)
        {
        }

        #endregion // Constructor

        /// <summary>
        /// Set Keystatus On for VAD. Does not return before keystatus has been checked.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="fromRtKeyOnThread"></param>
        /// <returns></returns>
        public override ApciDef.ReturnCode Set_KeyOn(UInt32 timeout, bool fromRtKeyOnThread = false)
        {
            UInt32 ulVadAnswer;
            Byte[] command = new Byte[7];

            /* negative response if not in state OPEN */
            if (State.OPEN != this.CurrentState)
            {
                // Outside OPEN nothing is sent and the key-on failure code is returned at once.
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // Seven-byte IOCTL: bytes 0 and 1 both hold DRIVER_SET_KEYON, byte 2 holds
            // VAD_SET_KEYON, and bytes 3 to 6 carry the timeout, most significant byte first.
            command[0] = DRIVER_SET_KEYON;
            command[1] = DRIVER_SET_KEYON;
            command[2] = VAD_SET_KEYON;
            // Example: timeout 120000 (0x0001D4C0) puts 0x00, 0x01, 0xD4, 0xC0 into bytes 3 to 6.
            command[3] = (Byte)((timeout & 0xff000000) >> 24);
            command[4] = (Byte)((timeout & 0x00ff0000) >> 16);
            command[5] = (Byte)((timeout & 0x0000ff00) >> 8);
            command[6] = (Byte)(timeout & 0x000000ff);

            // The length comes from the array, so the send length always matches the frame size.
            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, (short)command.Length);

            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOn returned %d", ulVadAnswer);
                // Calls from the key-on thread skip HandleHWNotResponding and only report
                // SET_KEYON_FAILED.
                if (!fromRtKeyOnThread)
                {
                    this.HandleHWNotResponding();
                }
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // A key-on failure reported by the adapter gets its own return code,
            // ERR_VAD_KEY_ON_FAILED, but otherwise follows the missing-answer handling.
            if (RP1210AnswerValues.ERR_VAD_KEY_ON_FAILED == ulVadAnswer)
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOn returned %d", ulVadAnswer);
                if (!fromRtKeyOnThread)
                {
                    this.HandleHWNotResponding();
                }
                return ApciDef.ReturnCode.ERR_VAD_KEY_ON_FAILED;
            }

            // Invalid command or value: logged, returned as NEGATIVE_RESPONSE_IN_SPDU, and the
            // connection is kept.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15010:0001", ulVadAnswer);
                return ApciDef.ReturnCode.NEGATIVE_RESPONSE_IN_SPDU;
            }

            // Any other nonzero answer is logged as an internal error and, outside the key-on
            // thread, treated as a lost adapter.
            MyLog.InsertInternalError("Module 15010:0002", ulVadAnswer);
            if (!fromRtKeyOnThread)
            {
                this.HandleHWNotResponding();
            }
            return ApciDef.ReturnCode.ERR_INTERNAL;
        }

        /// <summary>
        /// Set Keystatus Off for VAD. Does not return before keystatus has been checked.
        /// </summary>
        /// <returns></returns>
        public override ApciDef.ReturnCode Set_KeyOff()
        {
            UInt32 ulVadAnswer;
            Byte[] command = new Byte[7];

            if (State.OPEN != this.CurrentState)
            {
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // Key off keeps the two DRIVER_SET_KEYON header bytes and zeroes the VAD_SET_KEYON
            // byte and all timeout bytes.
            command[0] = DRIVER_SET_KEYON;
            command[1] = DRIVER_SET_KEYON;
            command[2] = 0;
            command[3] = 0;
            command[4] = 0;
            command[5] = 0;
            command[6] = 0;

            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, (short)command.Length);
            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOff returned %d", ulVadAnswer);
                // No thread flag exists for key off, so a missing answer always runs
                // HandleHWNotResponding.
                this.HandleHWNotResponding();
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // Rejected command or value is only logged; the connection is left as it is.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15011:0001", ulVadAnswer);
                return ApciDef.ReturnCode.NEGATIVE_RESPONSE_IN_SPDU;
            }

            MyLog.InsertInternalError("Module 15011:0002", ulVadAnswer);
            this.HandleHWNotResponding();
            return ApciDef.ReturnCode.ERR_INTERNAL;
        }

        /// <summary>
        /// GetReasonForNoDSR
        /// </summary>
        /// <param name="pulReason"></param>
        /// <param name="pulComProvider"></param>
        /// <param name="pszReasonText"></param>
        /// <returns></returns>
        public override ApciDef.ReturnCode GetReasonForNoDSR(ref UInt32 pulReason, ref UInt32 pulComProvider, StringBuilder pszReasonText)
        {
            // Copies the last recorded reason and appends its text to whatever the builder already
            // holds; the result is SUCCESS in every case.
            pulReason = (uint)this.LastReason.Reason;
            // Fixed per adapter class; Port88890020 reports a different number here.
            pulComProvider = 88894000u;
            pszReasonText.Append(this.LastReason.ReasonText);
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// KeyOnOffSupported
        /// </summary>
        /// <returns></returns>
        public override bool KeyOnOffSupported()
        {
            // Overrides the base answer of false so key control is offered for this adapter.
            return true;
        }
    }
}
