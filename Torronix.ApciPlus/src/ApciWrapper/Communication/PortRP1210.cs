/*
 * Turns an RP1210 connection object into a Port. The constructor forces pass-all filters, echo and
 * raw J1708 mode, then starts four worker threads that share CurrentState and a set of
 * ManualResetEvents. ConnectionThread re-establishes the link; PortThread reacts to the connected,
 * hardware-not-responding and kill events and resumes the other workers; ReceiveThread reads
 * timestamped frames into mailboxes; HWStatusThread polls ignition state into DSRHandler.
 * SendMessage appends a J1587 checksum and sends under csMailbox, while SendReceive installs
 * filters, sends, and waits on a semaphore for a reply newer than the last echoed send. Close
 * signals m_KillThread, joins each worker, then releases the mailbox, semaphore and connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.GenericRp1210;
using Torronix.ApciPlus.Rp1210;
using Win32;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    /// <summary>
    /// Every worker thread receives this instance as its start argument and reads its protected
    /// fields directly, so a change made by one thread is seen by the others on their next pass.
    /// </summary>
    internal class PortRP1210 : Port
    {
        /// <summary>
        /// Connection states read by every worker thread. Only OPEN lets ReceiveThread read frames;
        /// OPEN_DSROFF makes it call CheckKey instead, and ConnectionThread picks its action from
        /// the current value.
        /// </summary>
        public enum State
        {
            CONNECTING,
            OPEN,
            DISCONNECTING,
            OPEN_DSROFF,
            CONNECTING_CANTSETMODE,
            CLOSING
        };

        /// <summary>
        /// Serves two purposes. It is the largest data length taken from a frame: 255 data bytes
        /// plus the 5-byte prefix gives the 260-byte limit in ReceiveThread. It is also the
        /// MailboxNumber for which SendMessage sets no mailbox count.
        /// </summary>
        private const int MAX_MESSAGE_LENGTH_MAILBOX = 255; // Max length of message to add to mailbox
        private const int DSR_TIMEOUT = 200;                   // milliseconds before assuming Key OFF if a 'Threaded thread' calls
        /// <summary>
        /// Passed as nBlockOnRequest when InternalGetCommunicationStatus queries hardware status;
        /// GetKeyState passes 1 instead.
        /// </summary>
        internal const int GetHWStatusBlockingMode = 0x00000000;
        /// <summary>
        /// Each received frame starts with a 4-byte big-endian timestamp and one echo byte;
        /// AddMessageToMailboxes strips this prefix before storing the data.
        /// </summary>
        private const int TimeStampAndEchoSize = 5;            // TimestampSize (=sizeof(uint)) + EchoSize (=sizeof(byte)) = 1 + 4
        /// <summary>
        /// Written by SetState from several threads without a lock; each worker rereads it on every
        /// loop pass.
        /// </summary>
        protected State CurrentState;
        protected string m_RP1210DllName;
        /// <summary>
        /// Kept until Close. ConnectionThread calls Close on it when it exits, so Close drops this
        /// reference only after joining that thread.
        /// </summary>
        protected IConnection m_TheRP1210;

        /// <summary>
        /// One thread per worker; Close joins each one and clears the reference once it has
        /// finished.
        /// </summary>
        protected Thread m_hConnectionThread;
        protected Thread m_hReceiveThread;
        protected Thread m_hPortThread;
        protected Thread m_hHWStatusThread;

        /// <summary>
        /// Index 0 in every worker's WaitAny array. WaitAny returns the lowest signaled index, so
        /// once this is set it wins over the run gates and ends each loop.
        /// </summary>
        protected ManualResetEvent m_KillThread;
        /// <summary>
        /// Set by ReceiveThread on read code 142 and reset by PortThread when it handles it.
        /// </summary>
        protected ManualResetEvent m_HWNotResponding;
        /// <summary>
        /// Set when the link is up. PortThread resets it after handling, because a manual-reset
        /// event left set would make WaitAny return at once on every pass.
        /// </summary>
        protected ManualResetEvent m_Connected;
        protected ManualResetEvent m_SendComplete;
        protected ManualResetEvent m_SendRequest;
        protected ManualResetEvent m_SendInterrupted;

        /// <summary>
        /// Per-worker run gates: Suspend* resets them and Resume* sets them. A worker whose gate is
        /// reset wakes every second on the WaitAny timeout and skips its work.
        /// </summary>
        private readonly ManualResetEvent connectionThreadRun = new ManualResetEvent(false);
        private readonly ManualResetEvent receiveThreadRun = new ManualResetEvent(false);
        private readonly ManualResetEvent portThreadRun = new ManualResetEvent(false);
        internal readonly ManualResetEvent hwStatusThreadRun = new ManualResetEvent(false);

        /// <summary>
        /// Mailbox used only by SendReceive; its filters and count are replaced on every call.
        /// </summary>
        protected Byte uchSendReceiveMailbox;
        /// <summary>
        /// Created with count 0 and maximum 45 and handed to MailboxCreate. SendReceive waits on it
        /// once for each candidate reply.
        /// </summary>
        protected SemaphoreSlim m_hSendReceiveSemaphore;

        protected short m_nDeviceID = 0;
        protected short m_nClient = 0;
        /// <summary>
        /// Tick count of the last stored frame. GetKeyState skips the hardware query for 200 ticks
        /// after it.
        /// </summary>
        protected UInt32 m_lastSystemTime = 0;
        /// <summary>
        /// High and low halves of a 64-bit frame time. The high half increments whenever a new
        /// 32-bit adapter timestamp is smaller than the previous one.
        /// </summary>
        protected UInt32 m_ulLastMessageTimeHigh = 0;
        protected UInt32 m_ulLastMessageTimeLow = 0;
        /// <summary>
        /// Timestamp of the last frame with a nonzero echo byte; SendReceive discards replies
        /// stamped before it.
        /// </summary>
        protected UInt32 m_ulLastSendTime = 0;
        /// <summary>
        /// Scale applied to adapter timestamps. A value of 1000 keeps the raw low word; any other
        /// value multiplies the 64-bit time by it and divides by 1000.
        /// </summary>
        protected Int32 m_lTimeStampWeight = 0;

        /// <summary>
        /// Reason code and text, written by SetDSRDown under csDSRState.
        /// </summary>
        protected ApciDef.ReasonForNoDsr LastReason = new ApciDef.ReasonForNoDsr();
        protected short m_LastRP1210ReturnCode = 0;
        protected short m_APCIDSRReason = 0;
        /// <summary>
        /// Lock object for DSR flag and LastReason updates; Close sets it to null.
        /// </summary>
        protected CRITICAL_SECTION csDSRState;
        protected bool m_csDSRStateInitialized = false;
        protected bool m_csTimeoutIsSet = false;
        /// <summary>
        /// Value compared against in SetSendTimeout. It starts at 500, so a first request for
        /// exactly 500 sends no blocking-timeout command.
        /// </summary>
        protected UInt32 m_ulCurrentTimeout = 500;

        /// <summary>
        /// Called by PortThread with (0, m_nClient) on connect, (1, -1) when the hardware stops
        /// responding, and (2, -1) on shutdown. It may be null.
        /// </summary>
        protected ApciDef.Rp1210ConnectionCallbackDelegate m_StatusCallback;

        /// <summary>
        /// The setup order matters. Settings are applied before any thread exists, and the state is
        /// set to OPEN before the threads start so ReceiveThread reads at once. ConnectionThread is
        /// started but not resumed, so it stays idle until Reconnect or HandleHWNotResponding sets
        /// its gate. Any failure calls Close and reports a code through uchRet.
        /// </summary>
        public PortRP1210(IConnection connection, out ApciDef.ReturnCode uchRet)
        {
            // Both casts assume an RP1210 connection. Any other type yields null, and the DeviceId
            // and callback reads below then throw.
            var adapter = connection.Adapter as Rp1210Adapter;
            var info = connection.Info as Rp1210Info;

            //
            // Initialization of 'critical sections' and thread controlling variables
            //
            m_hPortThread = null;
            m_hConnectionThread = null;
            m_hReceiveThread = null;
            m_hHWStatusThread = null;

            m_KillThread = new ManualResetEvent(false);
            m_HWNotResponding = new ManualResetEvent(false);
            m_Connected = new ManualResetEvent(false);
            m_SendComplete = new ManualResetEvent(false);
            m_SendRequest = new ManualResetEvent(false);
            m_SendInterrupted = new ManualResetEvent(false);

            m_hSendReceiveSemaphore = null;

            m_nDeviceID = adapter.DeviceId;
            m_lTimeStampWeight = adapter.TimestampWeight;

            CurrentState = State.CONNECTING;
            m_csDSRStateInitialized = false;
            m_csTimeoutIsSet = false;

            m_LastRP1210ReturnCode = 0;
            m_APCIDSRReason = 0;
            m_nClient = 129; // Only if this channel is connected will this value be changed

            m_ulLastMessageTimeHigh = 0;
            m_ulLastMessageTimeLow = 0;

            m_StatusCallback = info.Rp1210ConnectionCallback; // status callback
            // Starting reason, reported before any status check has run.
            LastReason.ReasonText = "Key OFF.";
            LastReason.Reason = 0;
            LastReason.ComProvider = 0;

            csDSRState = new CRITICAL_SECTION();
            m_csDSRStateInitialized = true;

            // Forces a .dll extension and keeps at most _MAX_PATH characters; for example
            // "adapter" becomes "adapter.dll".
            m_RP1210DllName = new string(Path.ChangeExtension(adapter.Rp1210Name, "dll").Take(_MAX_PATH).ToArray());
            if (MyLog == null)
            {
                MyLog = new Log();
                if (MyLog == null)
                {
                    uchRet = ApciDef.ReturnCode.ERR_CONDITION_ALREADY_CLOSED;
                    Close();
                    return;
                }
            }

            m_TheRP1210 = connection;
            if (m_TheRP1210 == null)
            {
                MyLog.InsertInternalError("M14001 C0001");
                uchRet = ApciDef.ReturnCode.ERR_INSUFFICIENT_MEMORY;
                Close();
                return;
            }

            if (adapter.Rp1210Version == "B") // check if OEM has chosen to treat vehicle power as a valid DSR coming from it's RP1210B interface
            {
                if (DSRHandler.Instance().GetTreatVehiclePowerAsDsr())
                {
                    DSRHandler.Instance().SetDsrHandling(0);
                }
            }

            try
            {
                // The receive path expects every frame to carry the timestamp and echo prefix and
                // to see all traffic. Filters are therefore opened, echo is turned on and J1708
                // raw mode is selected before ApplySettings. Any exception from this block ends
                // construction with ERR_BEYOND_LIMIT.
                if (connection.Settings.AdapterSettings is Rp1210AdapterSettingsBase adapterSettings)
                {
                    adapterSettings.SetAllFiltersToPass = true;
                    adapterSettings.EchoOn = true;
                }

                if (connection.Settings.CommunicationSettings is SaeJ1587Settings communicationSettings)
                {
                    communicationSettings.J1708ModeRaw = true;
                }

                connection.ApplySettings();
            }
            catch (Exception)
            {
                uchRet = ApciDef.ReturnCode.ERR_BEYOND_LIMIT;
                Close();
                return;
            }

            // With an initial count of 0, a Wait in SendReceive blocks until the mailbox signals a
            // stored message.
            m_hSendReceiveSemaphore = new SemaphoreSlim(0, 45);
            if (m_hSendReceiveSemaphore == null)
            {
                Close();
                uchRet = ApciDef.ReturnCode.ERR_CAN_INSUFFICIENT_SYSTEM_RESOURCES;
                return;
            }
            // The mailbox number is kept in uchSendReceiveMailbox and is deleted again in Close.
            MailboxCreate(m_hSendReceiveSemaphore, 300, false, out uchSendReceiveMailbox);

            m_hReceiveThread = new Thread(ReceiveThread);
            if (m_hReceiveThread == null)
            {
                Close();
                uchRet = ApciDef.ReturnCode.ERR_FUNCTION_CALL_ACTIVE;
                return;
            }

            m_hConnectionThread = new Thread(ConnectionThread);
            if (m_hConnectionThread == null)
            {
                Close();
                uchRet = ApciDef.ReturnCode.ERR_FUNCTION_CALL_ACTIVE;
                return;
            }

            m_hPortThread = new Thread(PortThread);
            if (m_hPortThread == null)
            {
                Close();
                uchRet = ApciDef.ReturnCode.ERR_FUNCTION_CALL_ACTIVE;
                return;
            }

            m_hHWStatusThread = new Thread(HWStatusThread);
            if (m_hHWStatusThread == null)
            {
                Close();
                uchRet = ApciDef.ReturnCode.ERR_FUNCTION_CALL_ACTIVE;
                return;
            }

            SetState(State.OPEN);

            // Start passes this instance as the portObject argument that each worker casts back to
            // PortRP1210.
            m_hPortThread.Start(this);
            m_hReceiveThread.Start(this);
            m_hHWStatusThread.Start(this);
            m_hConnectionThread.Start(this);

            // Opens the run gates of three workers; ConnectionThread's gate stays reset.
            ResumePortThread();
            ResumeReceiveThread();
            ResumeHwStatusThread();

            uchRet = ApciDef.ReturnCode.NO_ERRORS;
        }

        /// <summary>
        /// Sets CLOSING first so ConnectionThread does nothing on its last pass, then signals the
        /// kill event and joins each worker for up to 10 seconds. A worker that does not finish
        /// keeps its Thread reference. ConnectionThread is joined last because it closes
        /// m_TheRP1210 on exit, which must happen before that reference is dropped below.
        /// </summary>
        public override void Close()
        {
            SetState(State.CLOSING);

            // Set the event so that all threads terminate
            m_KillThread.Set();

            // Wait for the Thread objects that control the serial port connection to terminate
            if (m_hReceiveThread != null)
            {
                if (m_hReceiveThread.Join(10000))
                {
                    // Release the pointer to the Thread object.
                    m_hReceiveThread = null;
                }
                else
                {
                    MyLog.WriteTrace("ReceiveThread did not terminate!");
                }
            }

            if (m_hPortThread != null)
            {
                if (m_hPortThread.Join(10000))
                {
                    // Release the pointer to the Thread object.
                    m_hPortThread = null;
                }
                else
                {
                    MyLog.WriteTrace("PortThread did not terminate!");
                }
            }

            if (m_hHWStatusThread != null)
            {
                if (m_hHWStatusThread.Join(10000))
                {
                    // Release the pointer to the Thread object.
                    m_hHWStatusThread = null;
                }
                else
                {
                    MyLog.WriteTrace("HWStatusThread did not terminate!");
                }
            }

            if (m_hConnectionThread != null)
            {
                if (m_hConnectionThread.Join(10000))
                {
                    // Release the pointer to the Thread object.
                    m_hConnectionThread = null;
                }
                else
                {
                    MyLog.WriteTrace("ConnectionThread did not terminate!");
                }
            }

            Helper.APCIDEBUG("Finished Waiting for Threads");

            // Mailbox and semaphore are released only after the joins, once ReceiveThread and
            // SendReceive callers have had time to stop using them.
            MailBoxDelete(uchSendReceiveMailbox);

            if (m_hSendReceiveSemaphore != null)
            {
                m_hSendReceiveSemaphore.Dispose();
                m_hSendReceiveSemaphore = null;
            }

            if (m_TheRP1210 != null)
            {
                m_TheRP1210 = null;
            }

            if (MyLog != null)
            {
                MyLog = null;
            }

            if (m_csDSRStateInitialized)
            {
                csDSRState = null;
                m_csDSRStateInitialized = false;
            }
        }

        /// <summary>
        /// EOL mode is not available on this port; both EnterEOLMode and LeaveEOLMode report
        /// ERR_COMMAND_NO_FUNCTION.
        /// </summary>
        public override ApciDef.ReturnCode EnterEOLMode()
        {
            return ApciDef.ReturnCode.ERR_COMMAND_NO_FUNCTION;
        }

        public override ApciDef.ReturnCode LeaveEOLMode()
        {
            return ApciDef.ReturnCode.ERR_COMMAND_NO_FUNCTION;
        }

        /// <summary>
        /// Key on and off cannot be driven through this port; ignition state is only read, by
        /// HWStatusThread and GetKeyState.
        /// </summary>
        public override ApciDef.ReturnCode Set_KeyOn(UInt32 timeout, bool fromRtKeyOnThread = false)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        public override ApciDef.ReturnCode Set_KeyOff()
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        /// <summary>
        /// Marks DSR as down in both the general and the login flags and records the reason. All of
        /// it happens under csDSRState, so the flags and the reason change together for other
        /// holders of that lock.
        /// </summary>
        internal void SetDSRDown(UInt32 reason, string pszReasonText)
        {
            lock (csDSRState)
            {
                DSRHandler.Instance().SetDsrHasBeenDown(true);
                DSRHandler.Instance().SetDsrHasBeenDownLogin(true);
                DSRHandler.Instance().SetLastKnownDsr(false);

                LastReason.Reason = (ApciDef.NoDsrReason)reason;
                LastReason.ReasonText = pszReasonText;
            }
        }

        /// <summary>
        /// Fills the status from CurrentState. OPEN_DSROFF reports DSR down without touching the
        /// hardware. OPEN queries hardware status once. Any other state reports DSR down and
        /// records "Not connected".
        /// </summary>
        public override void InternalGetCommunicationStatus(byte uchClear, ref ApciDef.ComStatus pComStatusStruct)
        {
            short nRetVal;
            byte[] hwStatus = new byte[16];

            if (CurrentState == State.OPEN_DSROFF)
            {
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;
            }
            else if (State.OPEN == CurrentState)
            {
                // Non-blocking query using GetHWStatusBlockingMode; the 16-byte buffer is replaced
                // by the out value.
                nRetVal = RP1210_GetHardwareStatus(m_nClient, out hwStatus, 16, GetHWStatusBlockingMode);
                if (nRetVal != 0)
                {
                    MyLog.WriteTrace($"GetCommunicationStatus: DSR = 0; RP1210_GetHardwareStatus returned {nRetVal}");
                    pComStatusStruct.currentDsrStatus = 0;
                    pComStatusStruct.dsrHasBeenDown = 1;
                    string logMsg = $"GetHWStatus returned {nRetVal}";
                    SetDSRDown((uint)ApciDef.NoDsrReason.DEF_ReasonForNoDsr_COM, logMsg);

                    // Return code 129 leads to a full Reconnect through DISCONNECTING. Any other
                    // nonzero code goes through HandleHWNotResponding, which moves to OPEN_DSROFF
                    // and resumes ConnectionThread.
                    switch (nRetVal)
                    {
                        case 129:
                            Reconnect();
                            break;

                        default:
                            HandleHWNotResponding();
                            break;
                    }
                }
                else if ((hwStatus[0] & 33) == 33)
                {
                    // The mask 33 tests bits 0 and 5 of the first status byte together, and DSR is
                    // reported up only with both set. The has-been-down flag is reported before
                    // uchClear clears it, so a clearing caller sees a down event once.
                    pComStatusStruct.currentDsrStatus = 1;
                    DSRHandler.Instance().SetLastKnownDsr(true);
                    lock (csDSRState)
                    {
                        pComStatusStruct.dsrHasBeenDown = Convert.ToByte(DSRHandler.Instance().GetDsrHasBeenDown());
                        if (Convert.ToBoolean(uchClear))
                        {
                            DSRHandler.Instance().SetDsrHasBeenDown(false);
                        }
                    }
                }
                else
                {
                    DSRHandler.Instance().SetLastKnownDsr(false);
                    pComStatusStruct.currentDsrStatus = 0;
                    pComStatusStruct.dsrHasBeenDown = 1;

                    // Bit 5 clear is recorded as key off; bit 5 set with bit 0 clear is recorded
                    // as hardware not allocated. For example, status byte 0x20 gives "HW not
                    // allocated." and 0x01 gives "Key OFF.".
                    if ((hwStatus[0] & 32) == 0)
                    {
                        SetDSRDown((uint)ApciDef.NoDsrReason.DEF_ReasonForNoDsr_OFF, "Key OFF.");
                    }
                    else
                    {
                        SetDSRDown((uint)ApciDef.NoDsrReason.DEF_ReasonForNoDsr_COM, "HW not allocated.");
                    }
                }
            }
            else
            {
                DSRHandler.Instance().SetLastKnownDsr(false);
                pComStatusStruct.currentDsrStatus = 0;
                pComStatusStruct.dsrHasBeenDown = 1;
                SetDSRDown((uint)ApciDef.NoDsrReason.DEF_ReasonForNoDsr_COM, "Not connected");
            }
        }

        /// <summary>
        /// Reports m_APCIDSRReason, which the constructor sets to 0, and no provider, and always
        /// returns ERR_NO_REASON_AVAILABLE. pszReasonText is left as passed.
        /// </summary>
        public override ApciDef.ReturnCode GetReasonForNoDSR(ref UInt32 pulReason, ref UInt32 pulComProvider, StringBuilder pszReasonText)
        {
            pulReason = (UInt32)m_APCIDSRReason;
            pulComProvider = 0;
            return ApciDef.ReturnCode.ERR_NO_REASON_AVAILABLE;
        }

        /// <summary>
        /// Reads status from DSRHandler, then replaces dsrHasBeenDown with the separate login flag.
        /// That flag is cleared only when current DSR is 1, so a drop stays reported to login
        /// callers until a read sees DSR back up.
        /// </summary>
        public override void InternalGetCommunicationStatusForLogin(ref ApciDef.ComStatus pComStatusStruct)
        {
            DSRHandler.Instance().GetCommunicationStatus(0, ref pComStatusStruct);

            if (DSRHandler.Instance().GetDsrHasBeenDownLogin())
            {
                pComStatusStruct.dsrHasBeenDown = 1;
            }
            else
            {
                pComStatusStruct.dsrHasBeenDown = 0;
            }

            if (pComStatusStruct.currentDsrStatus == 1)
            {
                lock (csDSRState)
                {
                    DSRHandler.Instance().SetDsrHasBeenDownLogin(false);
                }
            }
        }

        /// <summary>
        /// Splits a millisecond timeout into a buffer-size multiplier and a timeout multiplier
        /// whose product approximates it, then sends the blocking-timeout command. Below 256 the
        /// value is used directly (100 gives 100 x 1). Below 1000 it is divided by 20 (500 gives 25
        /// x 20). Otherwise it is divided by 200 (5000 gives 25 x 200). Integer division truncates,
        /// so 990 gives 49 x 20 = 980. Above 51199 the quotient no longer fits a byte, and the cast
        /// keeps only its low 8 bits.
        /// </summary>
        public override ApciDef.ReturnCode SetSendTimeout(J1587SendMessage Message, UInt32 timeout)
        {
            if (timeout != m_ulCurrentTimeout)
            {
                byte bufferSizeMultiplier = 10;
                byte timeoutMultiplier = 50;
                ApciDef.ReturnCode retval = ApciDef.ReturnCode.NO_ERRORS;

                if (256 > timeout)
                {
                    bufferSizeMultiplier = (byte)timeout;
                    timeoutMultiplier = 1;
                }
                else if (1000 > timeout)
                {
                    bufferSizeMultiplier = (byte)(timeout / 20);
                    timeoutMultiplier = 20;
                }
                else
                {
                    bufferSizeMultiplier = (byte)(timeout / 200);
                    timeoutMultiplier = 200;
                }

                // The cast assumes J1587 communication settings. A failure code from the command
                // is returned unchanged and leaves m_csTimeoutIsSet as it was.
                retval = (ApciDef.ReturnCode) ((SaeJ1587Settings) m_TheRP1210.Settings.CommunicationSettings).CommandSetBlockingTimeout(m_TheRP1210, bufferSizeMultiplier, timeoutMultiplier);
                if (retval != ApciDef.ReturnCode.NO_ERRORS)
                {
                    return retval;
                }

                m_csTimeoutIsSet = true;
                m_ulCurrentTimeout = timeout;
            }

            return ApciDef.ReturnCode.NO_ERRORS;
        }

        /// <summary>
        /// Refuses to send while DSRHandler says sending is not OK. Otherwise a copy of the message
        /// gets the checksum, and the outgoing buffer is the priority byte followed by the data.
        /// The send runs under csMailbox, so the mailbox count for the expected replies is set
        /// before another csMailbox holder can act on it.
        /// </summary>
        public override ApciDef.ReturnCode SendMessage(J1587SendMessage Message)
        {
            byte[] a = new byte[ERR_COMMAND_DELAYED_REPLY];

            if (!DSRHandler.Instance().OkToSend())
            {
                return ApciDef.ReturnCode.ERR_DATA_NOT_ACCEPTED;
            }

            short ret;
            // This will be the copy that's sent on the RP1210 line
            var gMessage = new J1587SendMessage(Message);

            if (!m_csTimeoutIsSet)
            {
                Helper.APCIDEBUG("Timeout is not set\n\r\r");
            }
            AddChecksum(gMessage);

            // Outgoing layout: byte 0 is the priority, followed by Length data bytes, with Length
            // read after AddChecksum. For 3 data bytes the size passed is 4.
            a[0] = gMessage.Priority;

            Array.Copy(gMessage.MessageData, 0, a, 1, gMessage.Length);

            // Automatic lock for m_Csmailbox releases lock once its gone out of the scope
            lock (csMailbox)
            {
                ret = RP1210_SendMessage(m_nClient, a, (byte)(gMessage.Length + 1), 0x0000, 0);
                Helper.APCIDEBUG($"RP1210_SendMessage(Blocking) returned {ret}\n\r");

                // Only a successful send arms the mailbox. A MailboxNumber equal to
                // MAX_MESSAGE_LENGTH_MAILBOX leaves all counts alone.
                if (ret == Rp1210Helper.RP1210_NO_ERRORS)
                {
                    if (gMessage.MailboxNumber != MAX_MESSAGE_LENGTH_MAILBOX)
                    {
                        MyMailbox[gMessage.MailboxNumber].SetCount(gMessage.NumberOfWantedAnswers);
                    }
                    return ApciDef.ReturnCode.NO_ERRORS;
                }
            }

            // Codes 129, 134 and 142 take the hardware-not-responding path and record a COM
            // reason, while 209 is only logged. Both groups return ERR_DATA_NOT_ACCEPTED; any
            // other failure code returns UNKNOWN_ERROR.
            switch (ret)
            {
                case 129:
                case 134:
                case 142:
                    HandleHWNotResponding();
                    SetDSRDown((uint)ApciDef.NoDsrReason.DEF_ReasonForNoDsr_COM, "HW not responding.");
                    string logMsg = $"SendMessage RP1210_SendMessage returned: {ret}";
                    MyLog.WriteTrace(logMsg);
                    return ApciDef.ReturnCode.ERR_DATA_NOT_ACCEPTED;

                case 209:
                    string txMsg = $"SendMessage RP1210_SendMessage returned: {ret}";
                    MyLog.WriteTrace(txMsg);
                    return ApciDef.ReturnCode.ERR_DATA_NOT_ACCEPTED;
            }

            return ApciDef.ReturnCode.UNKNOWN_ERROR;
        }

        /// <summary>
        /// Sets DISCONNECTING and wakes ConnectionThread, which suspends the connection, moves to
        /// CONNECTING and reconnects. m_Connected is reset so that only the new connection's signal
        /// reaches PortThread.
        /// </summary>
        protected void Reconnect()
        {
            SetState(State.DISCONNECTING);
            m_Connected.Reset();
            ResumeConnectionThread();
        }

        /// <summary>
        /// Single-filter form; forwards to the array overload with a count of 1.
        /// </summary>
        public override ApciDef.ReturnCode SendReceive(J1587SendMessage sendMessage, UInt32 sendTimeout, MailboxFilter mailboxFilter,
                       UInt32 receiveTimeout, out J1587ReceiveMessage mailboxMessage)
        {
            return SendReceive(sendMessage, sendTimeout, new[] { mailboxFilter }, 1, receiveTimeout, out mailboxMessage);
        }

        /// <summary>
        /// Runs one request/reply exchange on the dedicated mailbox. It clears the mailbox's count
        /// and filters and installs the first uchNumberOfMailboxFilters filters, so the array must
        /// hold at least that many. It then marks the message for one answer, applies the send
        /// timeout and sends. On success it waits on the semaphore, taking one message per signal,
        /// until it gets one stamped no earlier than the last echoed send.
        /// </summary>
        public override ApciDef.ReturnCode SendReceive(J1587SendMessage InSendMessage, UInt32 ulSendTimeout, MailboxFilter[] pMailboxFilter,
                       byte uchNumberOfMailboxFilters, UInt32 ulReceiveTimeout, out J1587ReceiveMessage MailboxMessage)
        {
            MailboxMessage = null;
            if (!DSRHandler.Instance().OkToSend())
            {
                return ApciDef.ReturnCode.ERR_DATA_NOT_ACCEPTED;
            }
            MailboxSetCount(uchSendReceiveMailbox, 0);
            MailBoxClearFilters(uchSendReceiveMailbox);

            MailboxFilter TempFilter;
            for (int i = 0; i < uchNumberOfMailboxFilters; i++)
            {
                TempFilter = pMailboxFilter[i];
                MailBoxAddFilter(uchSendReceiveMailbox, TempFilter);
            }

            InSendMessage.MailboxNumber = uchSendReceiveMailbox;
            InSendMessage.NumberOfWantedAnswers = 1;

            ApciDef.ReturnCode actRet = SetSendTimeout(InSendMessage, ulSendTimeout);
            if (actRet != ApciDef.ReturnCode.NO_ERRORS)
            {
                return actRet;
            }

            actRet = SendMessage(InSendMessage);
            m_csTimeoutIsSet = false; // Always set, since a client may use a PassThru interface. This prevents a new timeout to be set on every call.

            if (actRet == ApciDef.ReturnCode.NO_ERRORS)
            {
                // Wait for the response or timeout
                do
                {
                    try
                    {
                        // Each pass waits the full ulReceiveTimeout again, so skipping stale
                        // messages can extend the total wait. Casting UInt32.MaxValue gives -1,
                        // which SemaphoreSlim treats as an infinite wait. Other values above
                        // Int32.MaxValue become negative and throw, which ends in the catch below.
                        if (m_hSendReceiveSemaphore.Wait((int)ulReceiveTimeout))
                        {
                            actRet = (ApciDef.ReturnCode)MailboxGetNextMessage(uchSendReceiveMailbox, out MailboxMessage);
                        }
                        else
                        {
                            return ApciDef.ReturnCode.ERR_FUNCTION_TIMEOUT;
                        }
                    }
                    catch (AbandonedMutexException) // The mutex was abandoned since the port closed
                    {
                        MyLog.InsertInternalError(nameof(PortRP1210) + " SendReceive", 128);
                        return ApciDef.ReturnCode.ERR_CONDITION_ALREADY_CLOSED;
                    }
                    catch (Exception)
                    {
                        MyLog.InsertInternalError(nameof(PortRP1210) + " SendReceive", UInt32.MaxValue);
                        return ApciDef.ReturnCode.ERR_CONDITION_ALREADY_CLOSED;
                    }
                } while (m_ulLastSendTime > MailboxMessage.TimeStamp); // old message

                return ApciDef.ReturnCode.NO_ERRORS;
            }

            return actRet;
        }

        /// <summary>
        /// Always reports ERR_COMMAND_NO_FUNCTION; the baud rate is not changed here.
        /// </summary>
        public override ApciDef.ReturnCode ChangeBaudRate(UInt32 ulBaudRate)
        {
            return ApciDef.ReturnCode.ERR_COMMAND_NO_FUNCTION; /* yes I know it's a misleading code, but no time to do more*/
        }

        /// <summary>
        /// The RP1210_* methods keep the classic RP1210 call shapes but forward to the
        /// Rp1210Connection carried in the connection info. Any exception, including one caused by
        /// a missing carrier, is rethrown as Rp1210Exception naming the function and the adapter.
        /// The client IDs passed in are not used to pick the connection.
        /// </summary>
        public virtual short RP1210_SendMessage(short nClientID, byte[] pchClientMessage,
                                           short nMessageSize, short nNotifyStatusOnTx,
                                           short nBlockOnSend)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var connection = rp1210Info?.Carrier as Rp1210Connection;
            try
            {
                return connection.SendMessage(pchClientMessage, nMessageSize, nBlockOnSend);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.SendMessage, m_TheRP1210.Adapter, exception);
            }
        }

        /// <summary>
        /// ReceiveThread treats a result of 0 as no frame, a positive result as the byte count
        /// copied into pchAPIMessage, and a negative result as an error code.
        /// </summary>
        public virtual short RP1210_ReadMessage(short nClientID, byte[] pchAPIMessage,
                                           short nBufferSize, short nBlockOnRead)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var connection = rp1210Info?.Carrier as Rp1210Connection;

            try
            {
                return (short)connection.ReadMessage(pchAPIMessage, nBufferSize, nBlockOnRead);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.ReadMessage, m_TheRP1210.Adapter, exception);
            }
        }

        public virtual short RP1210_ClientConnect(int hwnd, short nDeviceID, byte[] pchProtocol,
                                             int lTxBufferSize, int lRcvBufferSize,
                                             short nIsAppPacketingIncomingMsgs)
        {
            // Already done in the constructor...
            return Rp1210Helper.RP1210_NO_ERRORS;
        }

        public virtual short RP1210_ClientDisconnect(short nClientID)
        {
            // not used...
            return Rp1210Helper.RP1210_NO_ERRORS;
        }

        /// <summary>
        /// Forwards a command number and payload to the carrier connection; errors are wrapped as
        /// in RP1210_SendMessage.
        /// </summary>
        public virtual short RP1210_SendCommand(short nCommandNumber,
                                           short nClientID, byte[] pchClientCommand,
                                           short nMessageSize)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var connection = rp1210Info?.Carrier as Rp1210Connection;
            try
            {
                return connection.SendCommand(nCommandNumber, pchClientCommand, nMessageSize);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.SendCommand, m_TheRP1210.Adapter, exception);
            }
        }

        /// <summary>
        /// Version strings come from the adapter object rather than from the carrier connection.
        /// </summary>
        public virtual void RP1210_ReadVersion(out string pchDLLMajorVersion, out string pchDLLMinorVersion,
                                          out string pchAPIMajorVersion, out string pchAPIMinorVersion)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var adapter = m_TheRP1210.Adapter as Rp1210Adapter;
            var connection = rp1210Info?.Carrier as Rp1210Connection;
            try
            {
                adapter.ReadVersion(out pchDLLMajorVersion, out pchDLLMinorVersion, out pchAPIMajorVersion, out pchAPIMinorVersion);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.ReadVersion, m_TheRP1210.Adapter, exception);
            }
        }

        /// <summary>
        /// Error text is looked up on the adapter; any exception is wrapped with the GetErrorMsg
        /// function tag.
        /// </summary>
        public virtual short RP1210_GetErrorMsg(short nErrorCode, out string pchDescription)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var adapter = m_TheRP1210.Adapter as Rp1210Adapter;
            var connection = rp1210Info?.Carrier as Rp1210Connection;
            try
            {
                return adapter.GetErrorMsg(nErrorCode, out pchDescription);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.GetErrorMsg, m_TheRP1210.Adapter, exception);
            }
        }

        /// <summary>
        /// The blocking mode is forwarded but the info size is not, so the returned array length
        /// comes from the carrier.
        /// </summary>
        public virtual short RP1210_GetHardwareStatus(short nClientID, out byte[] pchClientInfo,
                                                 short nInfoSize, short nBlockOnRequest)
        {
            var rp1210Info = (m_TheRP1210.Info as Rp1210Info);
            var connection = rp1210Info?.Carrier as Rp1210Connection;
            try
            {
                return connection.GetHardwareStatus(out pchClientInfo, nBlockOnRequest);
            }
            catch (Exception exception)
            {
                throw new Rp1210Exception(Rp1210Function.GetHardwareStatus, m_TheRP1210.Adapter, exception);
            }
        }

        /// <summary>
        /// Returns 1 without a hardware query when a frame was stored within the last 200 ticks;
        /// for example, last frame at tick 10000 and now 10150. Otherwise a blocking status query
        /// reports bit 0 of the first byte, and a failed query gives 0.
        /// </summary>
        public virtual short GetKeyState()
        {
            var hwStatus = new byte[16];
            // Try not to check hw to often, it costs when used for checking transceiver reset when doing DL etc
            // also this function is called from the main thread in order to return synchronous values instead
            // of several calls where the DsrHandler must be used for checking DSR
            if (Helper.GetTickCount() < m_lastSystemTime + 200)
            {
                return 1;
            }

            if (RP1210_GetHardwareStatus(m_nClient, out hwStatus, 16, 1) == Rp1210Helper.RP1210_NO_ERRORS)
            {
                if (Convert.ToBoolean(hwStatus[0] & 1))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// The Suspend/Resume pairs only flip run gates. The target thread sees the change at its
        /// next WaitAny, and a thread already past its wait finishes the current pass first.
        /// </summary>
        private void SuspendConnectionThread()
        {
            connectionThreadRun.Reset();
        }

        protected void ResumeConnectionThread()
        {
            connectionThreadRun.Set();
        }

        private void SuspendPortThread()
        {
            portThreadRun.Reset();
        }

        protected void ResumePortThread()
        {
            portThreadRun.Set();
        }

        protected void SuspendHwStatusThread()
        {
            hwStatusThreadRun.Reset();
        }

        protected void ResumeHwStatusThread()
        {
            hwStatusThreadRun.Set();
        }

        private void SuspendReceiveThread()
        {
            receiveThreadRun.Reset();
        }

        protected void ResumeReceiveThread()
        {
            receiveThreadRun.Set();
        }

        /// <summary>
        /// Moves to OPEN_DSROFF, which stops ReceiveThread reading, then runs the reconnect
        /// callback and wakes ConnectionThread. In that state ConnectionThread polls DSRHandler
        /// until DSR reads 1, then signals m_Connected so PortThread returns to OPEN.
        /// </summary>
        public virtual void HandleHWNotResponding()
        {
            SetState(State.OPEN_DSROFF);
            m_Connected.Reset();
            CallReconnectCallback();
            ResumeConnectionThread();
        }

        /// <summary>
        /// Reports UInt32.MaxValue as the input queue size.
        /// </summary>
        protected override UInt32 GetInqueSize()
        {
            return UInt32.MaxValue;
        }

        /// <summary>
        /// Logs the transition and stores it. Which transitions are allowed is not checked, and any
        /// thread may call it.
        /// </summary>
        protected virtual void SetState(State newState)
        {
            switch (newState)
            {
                case State.OPEN:
                    Helper.APCIDEBUG("\n\rNew state: Open\n\r");
                    break;

                case State.CONNECTING:
                    Helper.APCIDEBUG("\n\rNew state: Connecting\n\r");
                    break;

                case State.DISCONNECTING:
                    Helper.APCIDEBUG("\n\rNew state: Disconnecting\n\r");
                    break;

                case State.OPEN_DSROFF:
                    Helper.APCIDEBUG("\n\rNew state: Open DSR Off\n\r");
                    break;

                case State.CONNECTING_CANTSETMODE:
                    Helper.APCIDEBUG("\n\rNew state: Connecting can't set mode\n\r");
                    break;

                default:
                    Helper.APCIDEBUG("\n\rNew state: Unknown state! Really BAD!\n\r");
                    break;
            }
            CurrentState = newState;
        }

        /// <summary>
        /// Hook run by ReceiveThread on each pass while in OPEN_DSROFF; empty here and overridable.
        /// </summary>
        protected virtual void CheckKey()
        {

        }

        /// <summary>
        /// Appends the J1587 checksum, the two's complement of the byte sum, so all bytes including
        /// it sum to 0 modulo 256. For example, data 0x80, 0x10 sums to 0x90 (144), so 112 (0x70)
        /// is appended. A sum of 0 gives 256, which the byte cast turns into 0.
        /// </summary>
        protected void AddChecksum(J1587SendMessage sMessage)
        {
            byte status = 0;

            for (int x = 0; x < sMessage.Length; x++)
            {
                // Byte addition wraps, keeping the running sum modulo 256.
                status += sMessage.MessageData[x];
            }

            sMessage.Add((byte)(256 - status)); // unsigned value 0-255
        }

        /// <summary>
        /// Recomputes the checksum over all bytes but the last and compares it with the last byte;
        /// the result is stored in CsOk as well as returned. Frames shorter than 3 bytes always
        /// fail. For example, 0x80 0x10 0x70 passes because 256 - 144 = 112 = 0x70.
        /// </summary>
        protected bool CheckReceivedChecksum(J1587ReceiveMessage sMessage)
        {
            byte status = 0;

            if (sMessage.Length < 3)
            {
                sMessage.CsOk = 0;
                return sMessage.CsOk == 1;
            }

            for (int x = 0; x < sMessage.Length - 1; x++)
            {
                status += sMessage.Message[x];
            }

            status = (byte)(256 - status);

            if (status == sMessage.Message[sMessage.Length - 1])
            {
                sMessage.CsOk = 1;
            }
            else
            {
                sMessage.CsOk = 0;
            }

            return sMessage.CsOk == 1;
        }

        /// <summary>
        /// Turns one raw frame into a J1587ReceiveMessage. It strips the 5-byte prefix, extends the
        /// timestamp to 64 bits, scales it, checks the checksum and notes echoed sends. The message
        /// is then stored in the mailboxes whatever the checksum result. Frames of 5 bytes or fewer
        /// are logged and dropped.
        /// </summary>
        protected void AddMessageToMailboxes(short messageLengt, byte[] RecMessage)
        {
            if (messageLengt <= TimeStampAndEchoSize)
            {
                var messageContents = string.Join(", ", RecMessage.Take(messageLengt));
                MyLog.InsertInternalError($"Message size is {messageLengt}: {messageContents}");
                return;
            }

            var sMessage = new J1587ReceiveMessage();
            var message = new Byte[messageLengt - TimeStampAndEchoSize];

            // ReceiveThread passes at most 260 bytes here, so the data length is at most 255 and
            // fits the byte.
            sMessage.Length = (byte)(messageLengt - 5);

            Array.Copy(RecMessage, 5, message, 0, sMessage.Length);
            sMessage.Message = message;
            // Bytes 0..3 form a big-endian timestamp; for example, 00 00 01 02 gives 258. For a
            // first byte of 128 or more the int arithmetic wraps in the default unchecked context,
            // and the cast keeps the same 32 bits.
            var lClientTimeStamp = (UInt32)(RecMessage[0] * (256 * 256 * 256) + RecMessage[1] * (256 * 256) + RecMessage[2] * 256 + RecMessage[3]);

            // A value smaller than the previous frame's is taken as a wrap of the 32-bit counter.
            // For example, previous 0xFFFFFFF0 and now 0x10 raises the high word by 1.
            if (lClientTimeStamp < m_ulLastMessageTimeLow)
            {
                m_ulLastMessageTimeHigh++;
            }

            m_ulLastMessageTimeLow = lClientTimeStamp;

            if (m_lTimeStampWeight != 1000)
            {
                // General calc: float timeStamp = (Hi : Lo) * timestampWeight / 1000 where timestampWeight = 1000/1000000 for us and 1000/1000 for ms
                // Fast calc     UINT32 timeStamp = (Hi : Lo) * timestampWeight
                var ulMsgTime = ((ulong)m_ulLastMessageTimeHigh << 32) + m_ulLastMessageTimeLow;
                // For example, high 1, low 0 and weight 1 give 4294967296 * 1 / 1000 = 4294967.
                // The result is then truncated to 32 bits.
                ulMsgTime = (ulMsgTime * (uint)m_lTimeStampWeight) / 1000;
                sMessage.TimeStamp = (uint)ulMsgTime;
            }
            else
            {
                // With weight 1000 the scaled value equals the raw one, so the multiplication is
                // skipped and the high word is ignored.
                sMessage.TimeStamp = m_ulLastMessageTimeLow;
            }

            CheckReceivedChecksum(sMessage);

            // A nonzero echo byte marks this as the adapter's copy of a sent frame. Its time
            // becomes the cutoff SendReceive uses to reject replies that predate the send.
            if (RecMessage[4] > 0)
            {
                m_ulLastSendTime = sMessage.TimeStamp;
            }

            PutMessageToMailboxes(sMessage);

            // Refreshes the tick used by GetKeyState's 200-tick shortcut.
            m_lastSystemTime = Helper.GetTickCount();
        }

        /// <summary>
        /// Worker that reads frames while the state is OPEN. Each pass waits up to one second for
        /// the kill event or the run gate. A timeout only records that the thread was idle, so the
        /// next resume is logged. The kill event has index 0 and ends the loop before any read.
        /// </summary>
        protected void ReceiveThread(object portObject) // running on port thread
        {
            var Port = (PortRP1210)portObject;
            Int16 ret;
            var recMessage = new byte[1024];

            Helper.APCIDEBUG("ReadThread Started\n\r");

            WaitHandle[] wait = { Port.m_KillThread, Port.receiveThreadRun };
            var wasKilled = true;

            while (true)
            {
                var signaled = WaitHandle.WaitAny(wait, 1000);

                switch (signaled)
                {
                    case 0:
                        break;

                    case 1:
                        if (wasKilled)
                        {
                            Helper.APCIDEBUG("Resuming ReceiveThread\n\r");
                            wasKilled = false;
                        }
                        break;

                    case WaitHandle.WaitTimeout:
                        wasKilled = true;
                        continue;

                    default:
                        wasKilled = true;
                        continue;
                }

                if (0 == signaled)
                {
                    Helper.APCIDEBUG("ReceiveThread Exit(2)\n\r");
                    break;
                }

                if (State.OPEN == Port.CurrentState)
                {
                    // Blocking read into a 1024-byte buffer reused across passes. Positive results
                    // up to 260 bytes go to the mailboxes; longer frames are dropped.
                    ret = Port.RP1210_ReadMessage(Port.m_nClient, recMessage, 1024, 1);

                    // ret now holds message length (or error code)
                    if (ret == Rp1210Helper.RP1210_NO_ERRORS)
                    {
                        Helper.APCIDEBUG("ReceivedMessage length = 0\n\r");
                    }
                    else if (ret > 0)
                    {
                        if (ret <= MAX_MESSAGE_LENGTH_MAILBOX + TimeStampAndEchoSize)
                        {
                            Port.AddMessageToMailboxes(ret, recMessage);
                        }
                        else
                        {
                            Helper.APCIDEBUG($"ReceivedMessage too long. Length = {ret}\n\r");
                        }
                    }
                    else // Error or warning
                    {
                        // Codes 139 and 213 are ignored and reading goes on. Code 142 also signals
                        // m_HWNotResponding, so PortThread moves to OPEN_DSROFF. Every code other
                        // than 139, 213 and 141 suspends this thread until PortThread resumes it
                        // on reconnect.
                        switch (Math.Abs(ret))
                        {
                            case 139:
                            case 213:
                                break;

                            case 142:
                                Port.m_HWNotResponding.Set();
                                Helper.APCIDEBUG($"ReadThread. Got {Math.Abs(ret)}\n\r");
                                if (Math.Abs(ret) != 141)    // Normal error code, means mailbox empty, don't suspend th
                                {
                                    Helper.APCIDEBUG("Suspending ReadThread\n\r");
                                    Port.SuspendReceiveThread();
                                }
                                break;

                            default:
                                Helper.APCIDEBUG($"ReadThread. Got {Math.Abs(ret)}\n\r");
                                if (Math.Abs(ret) != 141) // Normal error code, means mailbox empty, don't suspend th
                                {
                                    Helper.APCIDEBUG("Suspending ReadThread\n\r");
                                    Port.SuspendReceiveThread();
                                }
                                break;

                        }

                    }
                }
                else if (State.OPEN_DSROFF == Port.CurrentState)
                {
                    Port.CheckKey();
                }
            }
        }

        /// <summary>
        /// Worker that restores the link, gated by connectionThreadRun and acting on CurrentState.
        /// It suspends itself once connected or when the state is OPEN, and after a failure it
        /// retries every 100 ms while its gate stays set. On kill it makes one more pass over the
        /// state switch, then leaves the loop and closes the connection.
        /// </summary>
        protected static void ConnectionThread(object portObject) // running on conn thread
        {
            var Port = (PortRP1210)portObject;

            Helper.APCIDEBUG("ConnectionThread Started\n\r");

            WaitHandle[] wait = { Port.m_KillThread, Port.connectionThreadRun };
            var wasKilled = true;

            while (true)
            {
                var signaled = WaitHandle.WaitAny(wait, 1000);

                switch (signaled)
                {
                    case 0:
                        break;

                    case 1:
                        if (wasKilled)
                        {
                            Helper.APCIDEBUG("Resuming ConnectionThread\n\r");
                            wasKilled = false;
                        }
                        break;

                    case WaitHandle.WaitTimeout:
                        wasKilled = true;
                        continue;

                    default:
                        wasKilled = true;
                        continue;
                }

                switch (Port.CurrentState)
                {
                    // ResumeAndApplySettings re-applies the settings the constructor forced.
                    // Success sets m_Connected, which PortThread turns into OPEN.
                    case State.CONNECTING: // This will happen if we enter openand suspend port mode so we start reconnecting
                        var rp1210NotOk = false;
                        Helper.APCIDEBUG("ConnectionThread: Trying to connect.\n\r");
                        try
                        {
                            var info = (Rp1210Info)Port.m_TheRP1210.Info;

                            info.ResumeAndApplySettings();
                            Port.m_Connected.Set();
                            Helper.APCIDEBUG("Suspending ConnectionThread (Connected)\n\r");
                            Port.SuspendConnectionThread();
                        }
                        catch (Exception)
                        {
                            Helper.APCIDEBUG($"ConnectionThread: Could not connect. ret={Port.m_nClient}\n\r");
                            rp1210NotOk = true;
                        }

                        if (rp1210NotOk)
                        {
                            Thread.Sleep(100);
                        }
                        break;

                    // Suspends the connection and switches to CONNECTING, so the next pass
                    // reconnects.
                    case State.DISCONNECTING:
                        Helper.APCIDEBUG("ConnectionThread Call: RP1210_ClientDisconnect\n\r");
                        Port.m_TheRP1210.Suspend();
                        Port.SetState(State.CONNECTING);
                        Thread.Sleep(250); // We should not have to wait in this way but client spine seems to hang otherwise...
                        break;

                    case State.OPEN:
                        Port.SuspendConnectionThread();
                        Helper.APCIDEBUG("Suspending ConnectionThread\n\r");
                        break;

                    case State.CLOSING:
                        break;

                    // OPEN_DSROFF and CONNECTING_CANTSETMODE poll DSRHandler. Once DSR reads 1 the
                    // link counts as connected again without re-applying settings.
                    default:
                        ApciDef.ComStatus Status;
                        Status = new ApciDef.ComStatus();

                        DSRHandler.Instance().GetCommunicationStatus(0, ref Status);

                        if (Status.currentDsrStatus == 1)
                        {
                            Port.m_Connected.Set();
                            Helper.APCIDEBUG("Suspending ConnectionThread (HW status OK)\n\r");
                            Port.SuspendConnectionThread();
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                        break;
                }

                Helper.APCIDEBUG("ConnectionThread Checking KillEvent ...\n\r");
                // Checked after the state switch, so a kill still runs one state pass. Close sets
                // CLOSING first, which makes that pass do nothing.
                if (0 == signaled) // Check kill event
                {
                    Helper.APCIDEBUG("ConnectionThread ClientDisconnect.\n\r");
                    Helper.APCIDEBUG("ConnectionThread Exit\n\r");
                    break;
                }
            }

            // Runs on this thread, which is why Close joins this thread before dropping
            // m_TheRP1210.
            Port.m_TheRP1210.Close();
        }

        /// <summary>
        /// Event dispatcher with no timeout: it waits for any of five events and reacts. The lowest
        /// index wins when several are set, so m_Connected and m_HWNotResponding are handled before
        /// a pending kill.
        /// </summary>
        protected static void PortThread(object portObject)
        {
            PortRP1210 Port = (PortRP1210)portObject;

            WaitHandle[] WaitForCloseEvents = new WaitHandle[5];

            WaitForCloseEvents[0] = Port.m_SendRequest;
            WaitForCloseEvents[1] = Port.m_SendComplete;
            WaitForCloseEvents[2] = Port.m_Connected;
            WaitForCloseEvents[3] = Port.m_HWNotResponding;
            WaitForCloseEvents[4] = Port.m_KillThread;

            Helper.APCIDEBUG("PortThread Started\n\r");

            while (true)
            {
                switch (WaitHandle.WaitAny(WaitForCloseEvents))
                {
                    case 0:
                        break;

                    case 1:
                        Port.SetState(State.OPEN);
                        break;

                    // Resets m_Connected right after moving to OPEN; leaving the manual-reset
                    // event set would make WaitAny return 2 on every pass. It then reopens
                    // ReceiveThread and HWStatusThread, which may have suspended themselves, and
                    // reports code 0 with the client number.
                    case 2:
                        Helper.APCIDEBUG("PortThread: Got Connected signal.\n\r");
                        Port.SetState(State.OPEN);
                        Port.m_Connected.Reset();
                        Port.ResumeReceiveThread();
                        Port.ResumeHwStatusThread();
                        if (Port.m_StatusCallback != null)
                        {
                            Port.m_StatusCallback(0, Port.m_nClient);
                        }
                        break;

                    // Resets the event, marks DSR down for both normal and login readers, then
                    // hands over to HandleHWNotResponding and reports code 1.
                    case 3:
                        Helper.APCIDEBUG("PortThread: Got HWNotResponding signal.\n\r");
                        Port.m_HWNotResponding.Reset();
                        DSRHandler.Instance().SetDsrHasBeenDown(true);
                        DSRHandler.Instance().SetDsrHasBeenDownLogin(true);
                        Port.HandleHWNotResponding();

                        if (Port.m_StatusCallback != null)
                        {
                            Port.m_StatusCallback(1, -1);
                        }
                        break;

                    // Reports code 2 and ends the thread; this is the loop's only exit.
                    case 4:
                        Helper.APCIDEBUG("PortThread: Got KillThread signal.\n\r");
                        if (Port.m_StatusCallback != null)
                        {
                            Port.m_StatusCallback(2, -1);
                        }
                        return;
                }
            }
        }

        /// <summary>
        /// Chooses the status loop once, at start, from DSRHandler's vehicle-power setting. Both
        /// branches end in BlockingRP1210GetHwStatus unless a subclass overrides
        /// PollVehiclePowerForHwStatus.
        /// </summary>
        protected static void HWStatusThread(object portObject)
        {
            PortRP1210 Port = (PortRP1210)portObject;

            if (DSRHandler.Instance().GetTreatVehiclePowerAsDsr())
            {
                Port.PollVehiclePowerForHwStatus();
            }
            else
            {
                Port.BlockingRP1210GetHwStatus();
            }
        }

        /// <summary>
        /// The default implementation reuses the blocking status loop.
        /// </summary>
        protected virtual void PollVehiclePowerForHwStatus()
        {
            BlockingRP1210GetHwStatus();
        }

        /// <summary>
        /// Polling loop gated like the other workers. After a 100 ms pause it reads hardware status
        /// and, when that status carries key state, records key off through SetDSRDown or key on as
        /// last known DSR. It ends on kill or when the connection info is gone. When status gives
        /// no key state or throws, it suspends itself unless the state is OPEN or OPEN_DSROFF.
        /// </summary>
        protected virtual void BlockingRP1210GetHwStatus()
        {
            Helper.APCIDEBUG("HWStatusThread Started\n\r");

            WaitHandle[] wait = { m_KillThread, hwStatusThreadRun };
            var wasKilled = true;

            while (true)
            {
                var signaled = WaitHandle.WaitAny(wait, 1000);

                switch (signaled)
                {
                    case 0:
                        break;

                    case 1:
                        if (wasKilled)
                        {
                            Helper.APCIDEBUG("Resuming HWStatusThread\n\r");
                            wasKilled = false;
                        }
                        break;

                    case WaitHandle.WaitTimeout:
                        wasKilled = true;
                        continue;

                    default:
                        wasKilled = true;
                        continue;
                }

                Helper.APCIDEBUG("HWStatusThread Checking KillEvent ...\n\r");
                if (0 == signaled) // Check kill event
                {
                    Helper.APCIDEBUG("HWStatusThread Exit\n\r");
                    break;
                }

                try
                {
                    // In order not to hog the CPU make sure we don't flood the HW
                    Thread.Sleep(100);

                    // Check if TheRP1210 has been deleted
                    if (m_TheRP1210.Info == null)
                    {
                        Helper.APCIDEBUG("HWStatusThread Exit, Connection Closed\n\r");
                        break;
                    }

                    // The status carries key state only if it implements IHardwareStatusWithKeyOn;
                    // otherwise no DSR change is made on this pass.
                    var ignResponse = m_TheRP1210.GetHardwareStatus() as IHardwareStatusWithKeyOn;
                    if (ignResponse != null)
                    {
                        if (!ignResponse.IsKeyOn)
                        {
                            SetDSRDown((uint) ApciDef.NoDsrReason.DEF_ReasonForNoDsr_OFF, "Key Off");
                        }
                        else
                        {
                            DSRHandler.Instance().SetLastKnownDsr(true);
                        }
                    }
                    else
                    {
                        if ((CurrentState != State.OPEN) && (CurrentState != State.OPEN_DSROFF))
                        {
                            SuspendHwStatusThread();
                        }
                    }
                }
                catch (Exception)
                {
                    if ((CurrentState != State.OPEN) && (CurrentState != State.OPEN_DSROFF))
                    {
                        SuspendHwStatusThread();
                    }
                }
            }
        }

        private static void DisplayLastError(string handle, Exception ex)
        {

            handle += ": ";
            handle += ex.Message;
        }

        /// <summary>
        /// Character limit applied to the adapter DLL name in the constructor.
        /// </summary>
        private const Int32 _MAX_PATH = 260;

        private const Int32 _MAX_DRIVE = 3;
        private const Int32 _MAX_DIR = 256;
        private const Int32 _MAX_FNAME = 256;
        private const Int32 _MAX_EXT = 256;
    }
}
