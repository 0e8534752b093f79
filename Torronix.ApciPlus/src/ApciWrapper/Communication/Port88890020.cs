/*
 * Drives one adapter type over RP1210, adding ignition key control on top of the shared adapter
 * base. Key commands are sent as IOCTL byte arrays and only while the port is OPEN; the driver's
 * answer code is then mapped to a return code, and most failures hand the port to
 * HandleHWNotResponding. On construction the adapter is taken out of EOL mode when the base setup
 * succeeded. GetReasonForNoDSR reports the last recorded DSR reason under this adapter's own
 * provider number.
 */
using System.Text;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    using System;
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// RP1210 interface to TORRONIX-Diamond and Premium 
    /// </summary>
    internal class Port88890020 : PortTorronixAdapterBase
    {
        #region Constructor

        public Port88890020(IConnection connection, StringBuilder pszRP1210DllVersion, StringBuilder pszRP1210APIVersion, StringBuilder pszCurrentFWVersion, StringBuilder pszRecommendedFWVersion, out ApciDef.ReturnCode uchRet)
            : base(connection, pszRP1210DllVersion, pszRP1210APIVersion, pszCurrentFWVersion, pszRecommendedFWVersion, out uchRet)
        {
            this.SleepTimePollingThread = 100;
            this.m_bEOLStatus = false;
            // uchRet comes from the base constructor, which runs first; only a successful setup
            // triggers LeaveEOLMode, whose return code is discarded, and LeaveEOLMode itself still
            // does nothing unless the state is OPEN.
            if (ApciDef.ReturnCode.SUCCESS == uchRet)
            {
                this.LeaveEOLMode();
            }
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
            Byte[] command = new Byte[6];

            /* negative response if not in state OPEN */
            if (State.OPEN != this.CurrentState)
            {
                // Refusing outside OPEN means no command reaches the driver while the port is
                // disconnecting or in the key-off state.
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // Six-byte IOCTL: byte 0 is DRIVER_SET_KEYON, byte 1 is VAD_SET_KEYON, and bytes 2 to 5 carry the
            // timeout, most significant byte first.
            command[0] = DRIVER_SET_KEYON;
            command[1] = VAD_SET_KEYON;
            // Example: timeout 5000 (0x00001388) puts 0x00, 0x00, 0x13, 0x88 into bytes 2 to 5.
            command[2] = (Byte)((timeout & 0xff000000) >> 24);
            command[3] = (Byte)((timeout & 0x00ff0000) >> 16);
            command[4] = (Byte)((timeout & 0x0000ff00) >> 8);
            command[5] = (Byte)(timeout & 0x000000ff);

            // The driver's return is cast to uint so it compares directly with the
            // RP1210AnswerValues constants; zero means the command was accepted.
            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, 6);

            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOn returned %d", ulVadAnswer);
                // When called from the key-on thread a failure only returns a code; for every
                // other caller it also runs HandleHWNotResponding, which marks DSR down and moves
                // the port to DISCONNECTING.
                if (!fromRtKeyOnThread)
                {
                    this.HandleHWNotResponding();
                }
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            if (RP1210AnswerValues.ERR_VAD_KEY_ON_FAILED == ulVadAnswer)
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOn returned %d", ulVadAnswer);
                if (!fromRtKeyOnThread)
                {
                    this.HandleHWNotResponding();
                }
                return ApciDef.ReturnCode.ERR_VAD_KEY_ON_FAILED;
            }

            // A rejected command or value is logged as an internal error, but the connection is
            // left as it is and the caller gets NEGATIVE_RESPONSE_IN_SPDU.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15010:0001", ulVadAnswer);
                return ApciDef.ReturnCode.NEGATIVE_RESPONSE_IN_SPDU;
            }

            // Any other nonzero answer is logged, returned as ERR_INTERNAL and, outside the key-on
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
            Byte[] command = new Byte[6];

            if (State.OPEN != this.CurrentState)
            {
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // Same layout as key on, with the VAD_SET_KEYON byte and the timeout bytes all zero.
            command[0] = DRIVER_SET_KEYON;
            command[1] = 0;
            command[2] = 0;
            command[3] = 0;
            command[4] = 0;
            command[5] = 0;

            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, 6);
            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand SetKeyOff returned %d", ulVadAnswer);
                // There is no key-on-thread flag here, so a missing answer always runs
                // HandleHWNotResponding.
                this.HandleHWNotResponding();
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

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

        // Gets the reason why dsr is down if available.
        public override ApciDef.ReturnCode GetReasonForNoDSR(ref UInt32 pulReason, ref UInt32 pulComProvider, StringBuilder pszReasonText)
        {
            // Copies the last recorded reason code and text; Append adds to whatever the builder
            // already holds, and the result is SUCCESS in every case.
            pulReason = (uint)this.LastReason.Reason;
            // Fixed per adapter class; PortVocomII reports a different number here.
            pulComProvider = 88890020u;
            pszReasonText.Append(this.LastReason.ReasonText);
            return ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// KeyOnOffSupported
        /// </summary>
        /// <returns></returns>
        public override bool KeyOnOffSupported()
        {
            // Overrides the base answer of false, so callers may use Set_KeyOn and Set_KeyOff on
            // this adapter.
            return true;
        }
    }
}
