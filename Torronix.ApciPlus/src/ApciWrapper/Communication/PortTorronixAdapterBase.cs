/*
 * Supplies the RP1210 commands and DSR tracking shared by the adapter ports. EnterEOLMode,
 * LeaveEOLMode and ChangeBaudRate each build a two-byte command, send it through
 * RP1210_SendCommand and map the answer: zero is success, no response or an unexpected code runs
 * HandleHWNotResponding, and an invalid command or value is only logged. Connection status comes
 * from three places: InternalGetCommunicationStatus reads either the hardware status bytes or the
 * vehicle power state, CheckKey sets the state from a key-on reading, and
 * PollVehiclePowerForHwStatus keeps feeding DSRHandler from a loop until the kill event is set.
 * DSRHandler's has-been-down flag is read and optionally cleared under csDSRState.
 */
namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    using System;
    using System.Threading;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Error;

    /// <summary>
    /// RP1210 interface to TORRONIX-Diamond and Premium 
    /// </summary>
    internal partial class PortTorronixAdapterBase : PortRP1210
    {
        /// <summary>
        /// Requires OPEN and sends the two bytes DRIVER_ENTER_LEAVE_EOL and 1 as an IOCTL.
        /// </summary>
        public override ApciDef.ReturnCode EnterEOLMode()
        { 
            UInt32 ulVadAnswer;
            Byte[] command = new Byte[2];

            if (State.OPEN != this.CurrentState)
            {
                return ApciDef.ReturnCode.ENTER_EOL_FAILED;
            }

            command[0] = DRIVER_ENTER_LEAVE_EOL;
            command[1] = (Byte)1;

            // The flag is set before the send, so it reads true even when the command then fails.
            this.m_bEOLStatus = true;

            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, 2);

            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand EnterEOL returned %d", ulVadAnswer);
                this.HandleHWNotResponding();
                return ApciDef.ReturnCode.ENTER_EOL_FAILED;
            }

            // An invalid command or value returns COULD_NOT_PERFORM_ACTION without disconnecting.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15002:0001", ulVadAnswer);
                return ApciDef.ReturnCode.COULD_NOT_PERFORM_ACTION;
            }

            // Any other nonzero answer is logged as an internal error and the adapter is treated
            // as lost.
            MyLog.InsertInternalError("Module 15002:0002", ulVadAnswer);
            this.HandleHWNotResponding();
            return ApciDef.ReturnCode.ERR_INTERNAL;
        }

        /// <summary>
        /// Counterpart of EnterEOLMode with 0 as the second byte; the Port88890020 constructor
        /// calls it once the base setup succeeds.
        /// </summary>
        public override ApciDef.ReturnCode LeaveEOLMode()
        {
            UInt32 ulVadAnswer;
            Byte[] command = new Byte[2];

            if (State.OPEN != this.CurrentState)
            {
                return ApciDef.ReturnCode.LEAVE_EOL_FAILED;
            }

            command[0] = DRIVER_ENTER_LEAVE_EOL;
            command[1] = (Byte)0;

            // Cleared before the send, so it reads false even if the adapter never confirms
            // leaving EOL mode.
            this.m_bEOLStatus = false;

            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_IOCTL, this.m_nClient, command, 2);

            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand LeaveEOL returned %d", ulVadAnswer);
                this.HandleHWNotResponding();
                return ApciDef.ReturnCode.LEAVE_EOL_FAILED;
            }

            // As in EnterEOLMode, a rejected command is only logged and the connection is kept.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15003:0001", ulVadAnswer);
                return ApciDef.ReturnCode.COULD_NOT_PERFORM_ACTION;
            }

            MyLog.InsertInternalError("Module 15003:0002", ulVadAnswer);
            this.HandleHWNotResponding();
            return ApciDef.ReturnCode.ERR_INTERNAL;
        }

        /// <summary>
        /// Translates a baud rate into the adapter's one-byte code and sends it with
        /// CMD_SET_1708BAUD rather than as an IOCTL.
        /// </summary>
        public override ApciDef.ReturnCode ChangeBaudRate(UInt32 ulBaudrate)
        {
            UInt32 ulVadAnswer;
            Byte[] command = new Byte[2];

            command[0] = CHANGE_BAUD_NOW;

            // Codes do not follow rate order: 9600, 19200, 38400, 57600 and 115200 map to 0 to 4,
            // while 14400 maps to 5. Example: 57600 sends CHANGE_BAUD_NOW followed by 3.
            switch (ulBaudrate)
            {
                case 9600:
                    command[1] = (Byte)0;
                    break;

                case 14400:
                    command[1] = (Byte)5;
                    break;

                case 19200:
                    command[1] = (Byte)1;
                    break;

                case 38400:
                    command[1] = (Byte)2;
                    break;

                case 57600:
                    command[1] = (Byte)3;
                    break;

                case 115200:
                    command[1] = (Byte)4;
                    break;

                // Any other rate returns BAUDRATE_UNSUPPORTED before anything is sent.
                default:
                    return ApciDef.ReturnCode.BAUDRATE_UNSUPPORTED;
            }

            ulVadAnswer = (uint)this.RP1210_SendCommand(RP1210AnswerValues.CMD_SET_1708BAUD, this.m_nClient, command, 2);
            if (ulVadAnswer == 0)
            {
                return ApciDef.ReturnCode.SUCCESS;
            }

            /* Case ulVadAnswer = VAD_ERR_NO_RESPONSE or VAD_ERR_SYS_NO_RESPONSE */
            if ((RP1210AnswerValues.ERR_VAD_NO_RESPONSE == ulVadAnswer) ||
                (RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE == ulVadAnswer))
            {
                MyLog.WriteTrace("RP1210_SendCommand Set1708BAUD returned %d", ulVadAnswer);
                this.HandleHWNotResponding();
                return ApciDef.ReturnCode.SET_KEYON_FAILED;
            }

            // A rejected rate or command is logged and reported as COULD_NOT_PERFORM_ACTION; the
            // connection stays up.
            if (ulVadAnswer == RP1210AnswerValues.ERR_INVALID_COMMAND ||
                ulVadAnswer == RP1210AnswerValues.ERR_ILLEGALVALUE)
            {
                MyLog.InsertInternalError("Module 15005:0001", ulVadAnswer);
                return ApciDef.ReturnCode.COULD_NOT_PERFORM_ACTION;
            }

            MyLog.InsertInternalError("Module 15005:0002", ulVadAnswer);
            this.HandleHWNotResponding();
            return ApciDef.ReturnCode.ERR_INTERNAL;
        }

        /// <summary>
        /// KeyOnOffSupported
        /// </summary>
        /// <returns></returns>
        public override bool KeyOnOffSupported()
        {
            // Default for this class; Port88890020 and PortVocomII override it to return true.
            return false;
        }

        /// <summary>
        /// HW indicates that it is not responding
        /// </summary>
        public override void HandleHWNotResponding()
        {
            // Records the DSR reason, moves to DISCONNECTING and resets m_Connected, then calls
            // the reconnect callback and resumes the connection thread; the no-response and
            // unexpected-answer paths above all end here.
            SetDSRDown((uint)StatusReasonCode.DLL_NOT_TALKING_TO_VIM, "Not connected");
            this.CurrentState = State.DISCONNECTING;
            this.m_Connected.Reset();
            CallReconnectCallback();
            ResumeConnectionThread();
        }

        /// <summary>
        /// Fills pComStatusStruct according to the state. OPEN_DSROFF reports DSR down without
        /// recording a new reason. OPEN reads from vehicle power or hardware status, depending on
        /// DSRHandler's setting. Any other state reports DSR down and records a not-connected
        /// reason.
        /// </summary>
        public void InternalGetCommunicationStatus(bool uchClear, ref ApciDef.ComStatus pComStatusStruct)
        {
            if (State.OPEN_DSROFF == this.CurrentState)
            {
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;
                return;
            }

            if (State.OPEN == this.CurrentState)
            {
                // When vehicle power is treated as DSR, the status byte mask is not consulted at
                // all.
                if (DSRHandler.Instance().GetTreatVehiclePowerAsDsr())
                {
                    GetCommunicationStatusFromVehiclePower(uchClear, ref pComStatusStruct);
                }
                else
                {
                    GetCommunicationStatusFromHwStatus(uchClear, ref pComStatusStruct);
                }
            }
            else
            { /* state != OPEN and != OPEN_DSROFF */
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;
                SetDSRDown((uint)StatusReasonCode.DLL_NOT_TALKING_TO_VIM, "Not connected");
            }
        }

        /// <summary>
        /// Action taken by DSR handle thread when a key off is detected.
        /// </summary>
        protected void HandleKeyOFF()
        {
            // Lighter than HandleHWNotResponding: it switches to OPEN_DSROFF and wakes the
            // connection thread, but records no DSR reason and does not call the reconnect
            // callback.
            this.SetState(State.OPEN_DSROFF);
            this.m_Connected.Reset();
            this.ResumeConnectionThread();
        }
    
        /// <summary>
        /// Check which key status the VIM has and update DSRHandler.
        /// </summary>
        protected override void CheckKey()
        {
            try
            {
                // Hardware status that lacks key information leaves DSRHandler and the state
                // untouched.
                var status = m_TheRP1210.GetHardwareStatus() as IHardwareStatusWithKeyOn;
                if (status != null)
                {
                    DSRHandler.Instance().SetLastKnownDsr(status.IsKeyOn);
                    // Key on maps to OPEN and key off to OPEN_DSROFF, so this can move the port in
                    // either direction.
                    SetState(status.IsKeyOn ? State.OPEN : State.OPEN_DSROFF);
                }
            }
            catch (Rp1210Exception exp)
            {
                // Only a no-response error tears the connection down; other Rp1210Exception codes
                // are swallowed, and exceptions of other types propagate to the caller.
                if ((((uint) exp.ErrorCode) == RP1210AnswerValues.ERR_VAD_NO_RESPONSE) ||
                    (((uint) exp.ErrorCode) == RP1210AnswerValues.ERR_VAD_SYS_NO_RESPONSE))
                {
                    HandleHWNotResponding();
                }
            }
        }

        /// <summary>
        /// Reads the power flag under csDSRState; status without vehicle power support yields
        /// PowerUnknown, and the return value is SUCCESS in every case.
        /// </summary>
        protected Int16 GetVehiclePower(out TorronixAdapterPowerState ups)
        {
             ups = TorronixAdapterPowerState.PowerUnknown;

            lock (this.csDSRState)
            {
                var vehiclePower = m_TheRP1210.GetHardwareStatus() as IHardwareStatusVehiclePower;
                if (vehiclePower != null)
                {
                    ups = (vehiclePower.VehiclePower) ? TorronixAdapterPowerState.PowerOn : TorronixAdapterPowerState.PowerOff;
                }
                else
                {
                    ups = TorronixAdapterPowerState.PowerUnknown;
                }
            }
            return (short)ApciDef.ReturnCode.SUCCESS;
        }

        /// <summary>
        /// This function polls the VAD about vehicle power to check whether the VAD is powered or not.
        /// Strange things can happen, e.g. the VAD is removed but RP1210 does not always manage to see it.
        /// This thread runs ALL the time and checks ALL the time. Slow action messes with our communication.
        /// PollHwStatusThread() can be fast enough when there is communication in action. But this one must
        /// poll even when the VAD is not communicating.
        /// </summary>
        protected override void PollVehiclePowerForHwStatus()
        {
            Helper.APCIDEBUG("HWStatusThread Started\n\r");

            /* Wait for kill thread event or hw status resume event */
            WaitHandle[] h = new WaitHandle[2];
            // Index 0 is the kill event and index 1 the resume event; WaitAny returns the lowest
            // index among signalled handles, so kill wins when both are set.
            h[0] = this.m_KillThread;
            h[1] = this.hwStatusThreadRun;

            bool firstRun = true;

            while (true)
            {
                Int16 iRet;
                TorronixAdapterPowerState ups;

                // Holds the index of the signalled handle, or WaitTimeout when neither is set
                // within one second.
                int waitTime = WaitHandle.WaitAny(h, 1000);

                if (waitTime == WaitHandle.WaitTimeout)
                {
                    // A quiet second re-arms the resume trace, so the next resumed stretch logs it
                    // once more.
                    firstRun = true;
                    continue;
                }

                if (0 != waitTime)
                {
                    if (firstRun == true)
                    {
                        Helper.APCIDEBUG("Resuming HWStatusThread\n\r");
                        firstRun = false;
                    }
                }

                Helper.APCIDEBUG("HWStatusThread Checking KillEvent ...\n\r");

                // Checked after the resume trace, so a kill signal still returns before any power
                // read.
                if (0 == waitTime)
                {
                    Helper.APCIDEBUG("HWStatusThread Exit\n\r");
                    return;
                }

                iRet = GetVehiclePower(out ups);
                if (iRet < 0x80)
                {
                    // PowerOn refreshes DSRHandler's last-known DSR; PowerOff and PowerUnknown
                    // both record DSR down with the Power Off reason.
                    if (ups == TorronixAdapterPowerState.PowerOn)
                    {
                        DSRHandler.Instance().SetLastKnownDsr(true);
                    }
                    else
                    {
                        this.SetDSRDown((uint)StatusReasonCode.DLL_COMMUNICATION_OFF, "Power Off");
                    }
                }
                else if (this.CurrentState != State.OPEN && this.CurrentState != State.OPEN_DSROFF)
                {
                    // Outside OPEN and OPEN_DSROFF, a failing read suspends this loop through
                    // SuspendHwStatusThread.
                    SuspendHwStatusThread();
                }

                // Adds a pause of SleepTimePollingThread ms (100 unless a port sets another) after each
                // poll, on top of the wait above.
                Thread.Sleep(this.SleepTimePollingThread);
            }
        }

        /// <summary>
        /// Reads 16 status bytes from the adapter. Any read failure reports DSR down and records
        /// the failing code, then reconnects on ERR_PORTBUSY or treats the adapter as lost for
        /// every other code.
        /// </summary>
        protected void GetCommunicationStatusFromHwStatus(bool uchClear, ref ApciDef.ComStatus pComStatusStruct)
        {
            Int16 returnCode;

            Byte[] Status = new Byte[16];

            if ((returnCode = RP1210_GetHardwareStatus(this.m_nClient, out Status, 16, 0)) != RP1210AnswerValues.CMD_SUCCESS)
            {
                MyLog.WriteTrace(string.Format("GetCommunicationStatus: DSR = 0; RP1210_GetHardwareStatus returned {0}", returnCode));
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;

                string str = string.Format("GetHWStatus returned {0}", returnCode);
                SetDSRDown((uint)StatusReasonCode.DLL_NOT_TALKING_TO_VIM, str);
                // The reason is recorded before the recovery is chosen, so it holds the failing
                // code on both branches.
                switch (returnCode)
                {
                    case RP1210AnswerValues.ERR_PORTBUSY:
                        Reconnect();
                        break;
                    case RP1210AnswerValues.ERR_VAD_NO_RESPONSE:
                    default:
                        this.HandleHWNotResponding();
                        break;
                }
                return;
            }

            // Both bits of the 0x21 mask must be set: 0x21 or 0x23 passes, while 0x01 or 0x20
            // alone does not.
            if ((Status[0] & 0x21) == 0x21)
            {	// Key on and powered on.
                pComStatusStruct.currentDsrStatus = 1;
                DSRHandler.Instance().SetLastKnownDsr(true);
                // Has-been-down is reported before any clearing, so with uchClear true a past drop
                // is seen by this call and then reset under csDSRState.
                lock (this.csDSRState)
                {
                    pComStatusStruct.dsrHasBeenDown = Convert.ToByte(DSRHandler.Instance().GetDsrHasBeenDown());
                    if (uchClear)
                    {
                        DSRHandler.Instance().SetDsrHasBeenDown(false);
                    }
                }

                return;
            }

            // The read succeeded but the mask did not match, so this is reported as key off with
            // dsrHasBeenDown set.
            pComStatusStruct.currentDsrStatus = 0;
            pComStatusStruct.dsrHasBeenDown = 1;
            SetDSRDown((uint)StatusReasonCode.DLL_DSR_KEY_OFF_DETECTED, "Key OFF.");
        }

        /// <summary>
        /// Same shape as the hardware-status variant, but DSR follows the adapter power state
        /// instead of the status byte.
        /// </summary>
        protected void GetCommunicationStatusFromVehiclePower(bool uchClear, ref ApciDef.ComStatus pComStatusStruct)
        {
            Int16 returnCode;
                       
            TorronixAdapterPowerState ups;

            if ((returnCode = GetVehiclePower(out ups)) != RP1210AnswerValues.CMD_SUCCESS)
            {
                MyLog.WriteTrace(string.Format("GetCommunicationStatus: DSR = 0; RP1210_IOCTL(GetAdapterPowerState) returned {0}", returnCode));
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;

                string str = string.Format("Power State Unknown. returned {0}", returnCode);
                SetDSRDown((uint)StatusReasonCode.DLL_NOT_TALKING_TO_VIM, str);
                // ERR_PORTBUSY leads to Reconnect; every other code, including
                // ERR_VAD_NO_RESPONSE, treats the adapter as lost.
                switch (returnCode)
                {
                    case RP1210AnswerValues.ERR_PORTBUSY:
                        Reconnect();
                        break;
                    case RP1210AnswerValues.ERR_VAD_NO_RESPONSE:
                    default:
                        this.HandleHWNotResponding();
                        break;
                }
                return;
            }

            // Only PowerOn counts as DSR up; PowerUnknown falls through to the Power Off branch
            // below.
            if (ups == TorronixAdapterPowerState.PowerOn)
            {	// Powered on.
                pComStatusStruct.currentDsrStatus = 1;
                DSRHandler.Instance().SetLastKnownDsr(true);
                // Read before the optional clear, so a caller passing uchClear true sees a past
                // drop once before it is reset.
                lock (this.csDSRState)
                {
                    pComStatusStruct.dsrHasBeenDown = Convert.ToByte(DSRHandler.Instance().GetDsrHasBeenDown());
                    if (uchClear)
                    {
                        DSRHandler.Instance().SetDsrHasBeenDown(false);
                    }
                }

                return;
            }

            pComStatusStruct.currentDsrStatus = 0;
            pComStatusStruct.dsrHasBeenDown = 1;
            SetDSRDown((uint)StatusReasonCode.DLL_COMMUNICATION_OFF, "Power Off");
        }
    }
}
