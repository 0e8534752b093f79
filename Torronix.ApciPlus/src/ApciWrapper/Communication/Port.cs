/*
 * Holds the shared state and bookkeeping for every concrete port, while derived classes supply the
 * sending, receiving, key and status operations through the abstract members at the end. Received
 * messages enter through PutMessageToMailboxes, which logs them, feeds the checksum-OK ones to the
 * monitor and hands each one to every allocated mailbox slot. Bus traffic totals are accumulated
 * by UpdateBusLoad and turned into percentages by GetBusStat under the csBusLoad lock. Mailbox
 * slots are allocated and released under the csMailbox lock. SetBaudrateSequence drives a retrying
 * request through the derived SendReceive and then the derived ChangeBaudRate. The constructor
 * registers the port with the DSRHandler singleton, and Close must run to unregister it.
 */
using System;
using System.Threading;

using Torronix.ApciPlus.ApciWrapper.Monitoring;
using Torronix.ApciPlus.ApciWrapper.Swdl;
using Torronix.ApciPlus.Utilities;
using Win32;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    /// <summary>
    /// Klass som innehåller gemensamma funktioner för alla grenssnittstyper och
    /// kan hantera mätledningar.
    /// </summary>
    internal abstract class Port
    {
        #region Constants

        // Error Codes returned by APCI*2002
        protected const int ERR_SUCCESS = 0; 
        protected const int ERR_DLL_NOT_INITIALIZED = 128; 
        public const int ERR_INVALID_CLIENT_ID = 129; 
        protected const int ERR_CLIENT_ALREADY_CONNECTED = 130; 
        protected const int ERR_CLIENT_AREA_FULL = 131; 
        protected const int ERR_FREE_MEMORY = 132; 
        protected const int ERR_NOT_ENOUGH_MEMORY = 133; 
        protected const int ERR_INVALID_DEVICE = 134; 
        protected const int ERR_DEVICE_IN_USE = 135; 
        protected const int ERR_INVALID_PROTOCOL = 136; 
        protected const int ERR_TX_QUEUE_FULL = 137; 
        protected const int ERR_TX_QUEUE_CORRUPT = 138; 
        protected const int ERR_RX_QUEUE_FULL = 139; 
        protected const int ERR_RX_QUEUE_CORRUPT = 140; 
        protected const int ERR_MESSAGE_TOO_LONG = 141; 
        protected const int ERR_HARDWARE_NOT_RESPONDING = 142; 
        protected const int ERR_COMMAND_NOT_SUPPORTED = 143; 
        protected const int ERR_INVALID_COMMAND = 144; 
        protected const int ERR_TXMESSAGE_STATUS = 145; 
        protected const int ERR_ADDRESS_CLAIM_FAILED = 146; 
        protected const int ERR_CANNOT_SET_PRIORITY = 147; 
        protected const int ERR_CLIENT_DISCONNECTED = 148; 
        protected const int ERR_CONNECT_NOT_ALLOWED = 149; 
        protected const int ERR_CHANGE_MODE_FAILED = 150; 
        protected const int ERR_BUS_OFF = 151; 
        protected const int ERR_COULD_NOT_TX_ADDRESS_CLAIMED = 152; 
        protected const int ERR_ADDRESS_LOST = 153; 
        protected const int ERR_CODE_NOT_FOUND = 154; 
        protected const int ERR_BLOCK_NOT_ALLOWED = 155; 
        protected const int ERR_MULTIPLE_CLIENTS_CONNECTED = 156; 
        protected const int ERR_ADDRESS_NEVER_CLAIMED = 157; 
        protected const int ERR_WINDOW_HANDLE_REQUIRED = 158; 
        protected const int ERR_MESSAGE_NOT_SENT = 159; 
        protected const int ERR_MAX_NOTIFY_EXCEEDED = 160; 
        protected const int ERR_MAX_FILTERS_EXCEEDED = 161; 
        protected const int ERR_HARDWARE_STATUS_CHANGE = 162; 

        // AXCI*2002 Error Codes
        protected const int NO_ERRORS = 0; 
        protected const int ERR_INI_FILE_NOT_IN_WIN_DIR = 202; 
        protected const int ERR_INI_SECTION_NOT_FOUND = 204; 
        protected const int ERR_INI_KEY_NOT_FOUND = 205; 
        protected const int ERR_INVALID_KEY_STRING = 206; 
        protected const int ERR_DEVICE_NOT_SUPPORTED = 207; 
        protected const int ERR_INVALID_PORT_PARAM = 208; 
        protected const int ERR_OS_NOT_SUPPORTED = 220; 
        protected const int ERR_COMMAND_QUEUE_IS_FULL = 222; 
        protected const int ERR_CANNOT_SET_CAN_BAUDRATE = 224; 
        protected const int ERR_CANNOT_CLAIM_BROADCAST_ADDRESS = 225; 
        protected const int ERR_OUT_OF_ADDRESS_RESOURCES = 226; 
        protected const int ERR_ADDRESS_RELEASE_FAILED = 227; 
        protected const int ERR_COMM_DEVICE_IN_USE = 230; 
        protected const int ERR_DATA_LINK_CONFLICT = 441; 
        protected const int ERR_ADAPTER_NOT_RESPONDING = 453; 
        protected const int ERR_CAN_BAUD_SET_NONSTANDARD = 454; 
        protected const int ERR_MULTIPLE_CONNECTIONS_NOT_ALLOWED_NOW = 455; 
        protected const int ERR_J1708_BAUD_SET_NONSTANDARD = 456; 
        protected const int ERR_J1939_BAUD_SET_NONSTANDARD = 457; 
        protected const int ERR_COMMAND_TIMED_OUT = 213; 
        protected const int ERR_ISO15765_BAUD_SET_NONSTANDARD = 458; 

        // J2534 Error codes
        protected const int ERR_INVALID_IOCTL_ID = 600; 
        protected const int ERR_NULL_PARAMETER = 601; 
        protected const int ERR_HARDWARE_NOT_SUPPORTED = 602; 

        // AXCI*2002 non INI parameter errors    
        protected const int ERR_WRONG_KEY = 194;                    // Obsolete, not used in APCI because of security reasons
        protected const int ERR_NEWER_FIRMWARE_EXIST = 195;         // Obsolete, not used in APCI because of security reasons         
        protected const int ERR_INCOMPATIBLE_FIRMWARE = 196;        // Obsolete, not used in APCI because of security reasons
        protected const int ERR_ISO9141_WRONG_KEYWORD = 197;        // A place holder in the code that has never worked
        protected const int ERR_LOST_COMMUNICATION_WITH_ECU = 198; 
        protected const int ERR_WZC = 199;                          // Something wrong with the Wirless Zero Conf service  
        protected const int ERR_WLAN = 200;                         // Something wrong with the WLAN connection
        protected const int ERR_TCPIP = 201;                        // Something werond with the TCPIP connection

        // AXCI*2002 connect error codes
        protected const int ERR_KEY_OFF = 209;                      // Connect doesn't find key on but key on is expected
        protected const int ERR_TCP_TIMEOUT = 210;                  // Timeout during TCP/IP connect or data transfer
        protected const int ERR_TCP_SETUP = 211;                    // Failure during connect

        // AXCI*2002 internal error
        protected const int ERR_TRANSMISSION_ABORTED = 493; 
        protected const int ERR_NOT_SUPPORTED_YET = 494; 
        protected const int ERR_FAILURE = 495; 
        protected const int ERR_INVALID_PARAMETERS = 496; 
        protected const int ERR_CONNECTION_BUSY = 497; 
        protected const int ERR_COM_PORT_UNAVAILABLE = 499; 
        protected const int ERR_MODULE_INITIALIZATION_ERROR = 500; 

        // AXCI*2002 WLan errors
        protected const int ERR_INCOMPATIBLE_WLAN_DRIVER = 501; 
        protected const int ERR_ADAPTER_BUSY = 502; 
        protected const int ERR_CHECKSUM_ERROR = 503; 
        protected const int ERR_NEEDS_VEHIC_POWER = 504; 
        protected const int ERR_COMMAND_ABORTED = 505; 
        protected const int ERR_COMMAND_DELAYED_REPLY = 506; 
        protected const int ERR_PIN_SELECTION_ERROR = 507; 
        protected const int ERR_PIN_SELECTION_IN_USE_ERROR = 508; 
        protected const int ERR_PIN_SELECTION_FORMAT_ERROR = 509; 

        // AXCI*2002 Other error codes
        protected const int ERR_CANNOT_DETERMINE_BAUD_RATE = 603; 

        // Possible reasons for DSR to be false
        protected const int DSR_HANDLING_CHECK_DSR = 0; 
        protected const int DSR_HANDLING_IGNORE_DSR = 1; 
        protected const int DSR_HANDLING_TREAT_VEHICLEPOWER_AS_DSR = 2; 

        protected const int APCI_COM_PROVIDER_88890020 = 88890020; 
        protected const int APCI_COM_PROVIDER_VocomII = 88894000; 
        protected const int MAX_PATH = 260; 

        public const int APCI_NODSRREASON_KEY_OFF = 0x00000000; 
        public const int APCI_NODSRREASON_AXCI_NOT_OPEN = 0x00000001; 
        public const int APCI_NODSRREASON_HW_NOT_RESPONDING = 0x00000002; 
        public const int APCI_NODSRREASON_NO_VEHICLE_POWER = 0x00000003; 

        //Consts that are not supposed to end up as error messages on the GUI
        private const int MAX_NUMBER_OF_MAILBOXES = 100;

        #endregion

        #region Members

        /// <summary>
        /// A single parameterless notification; RegisterReconnectCallback stores one at a time, and
        /// a later registration replaces the earlier one.
        /// </summary>
        public delegate void ReconnectingCallback();

        /// <summary>
        /// A null slot is free; MailboxCreate fills the first free slot and MailBoxDelete sets it
        /// back to null.
        /// </summary>
        protected MailboxPorted[] MyMailbox = new MailboxPorted[MAX_NUMBER_OF_MAILBOXES];
        protected Log MyLog; 

        /// <summary>
        /// One past the highest index in use, not a count; PutMessageToMailboxes only walks slots
        /// below this bound, so it must be kept at least as large as the highest used index plus
        /// one.
        /// </summary>
        protected byte uchHigestMailboxNumber;
        /// <summary>
        /// Incremented only by UpdateBusLoad for the CHECKSUM_ERROR id, and reset only by
        /// ClearChecksumErrors, so ClearBusLoad leaves it untouched.
        /// </summary>
        protected uint ulChecksumErrors;
        /// <summary>
        /// The tick value taken by ClearBusLoad; GetBusStat measures elapsed time from here.
        /// </summary>
        protected uint ulStartTime;
        /// <summary>
        /// Scales the accumulated bus time in GetBusStat; the constructor sets it to 1e-3.
        /// </summary>
        protected double dTimerResolution;

        protected bool bLeaveEOL; 

        /// <summary>
        /// The three statistics arrays are indexed by eTotalBusLoad values, and the last slot,
        /// ALL_PDUS, holds the sum over every id passed to UpdateBusLoad.
        /// </summary>
        protected uint[] ulBusTimeForId = new uint[(int) ApciDef.eTotalBusLoad.ALL_PDUS + 1];
        protected uint[] ulNumberOfMessages = new uint[(int) ApciDef.eTotalBusLoad.ALL_PDUS + 1];
        protected uint[] ulNumberOfCharacters = new uint[(int) ApciDef.eTotalBusLoad.ALL_PDUS + 1];

        /// <summary>
        /// Used only as lock objects: csBusLoad guards the statistics arrays and the checksum
        /// counter, and csMailbox guards slot allocation and delivery.
        /// </summary>
        protected CRITICAL_SECTION csBusLoad;
        protected CRITICAL_SECTION csMailbox;
        protected bool csMailboxInitialized;
        protected bool csBusLoadInitialized;

        /// <summary>
        /// Receives only messages whose checksum was OK; the Monitor property exposes this same
        /// instance.
        /// </summary>
        private readonly CMonitor m_monitor = new CMonitor();

        /// <summary>
        /// Optional progress sink for SetBaudrateSequence; while it is null, that method reports no
        /// progress and counts retries down plainly.
        /// </summary>
        protected WriteBlockProgress m_pProgress;

        /// <summary>
        /// Target of BaudrateChangeByECU; while it is null, that method reports success without
        /// doing anything.
        /// </summary>
        protected CBaudrate m_pBaudrate;

        protected ReconnectingCallback m_reconnectCallback;

        #endregion

        #region Construction and closing

        public Port()
            : base()
        {
            m_pProgress = null;
            m_pBaudrate = null;

            MyLog = null;
            bLeaveEOL = false;
            dTimerResolution = 1e-3;
            
            ulChecksumErrors = 0;
            m_reconnectCallback = null;

            // The lock objects must exist before ClearBusLoad runs, because ClearBusLoad locks
            // csBusLoad and a lock on a null reference throws ArgumentNullException.
            csMailbox = new CRITICAL_SECTION();
            csMailboxInitialized = true;

            csBusLoad = new CRITICAL_SECTION();
            csBusLoadInitialized = true;

            ClearBusLoad();

            uchHigestMailboxNumber = 0;
            for (int a = 0; a < MAX_NUMBER_OF_MAILBOXES; a++)
            {
                MyMailbox[a] = null;
            }

            MyLog = new Log();

            // Registers this port with the DSRHandler singleton; Close clears the registration, so
            // an unclosed port stays reachable from there.
            DSRHandler.Instance().SetPortObject(this);
        }

        /// <summary>
        /// Releases nothing; the cleanup work is done in Close.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Unregisters from DSRHandler and drops every mailbox and the log. PutMessageToMailboxes
        /// and SetBaudrateSequence use MyLog without a null check, so they must not run after
        /// Close.
        /// </summary>
        public virtual void Close()
        {
            DSRHandler.Instance().SetPortObject(null);
            
            for (int a = 0; a < MAX_NUMBER_OF_MAILBOXES; a++)
            {
                if (MyMailbox[a] != null)
                {
                    MyMailbox[a] = null;
                    MyMailbox[a] = null;
                }
            }

            if (MyLog != null)
            {
                MyLog = null;
                MyLog = null;
            }
        }

        /// <summary>
        /// Supplies the tick base for ulStartTime and for the elapsed time in GetBusStat.
        /// </summary>
        public void APCIGetSystemTime(out uint ulSystemTime)
        {
            ulSystemTime = Helper.GetTickCount();
        }

        /// <summary>
        /// Derived ports override this to report key on/off support; the base reports none.
        /// </summary>
        public virtual bool KeyOnOffSupported()
        {
            return false;
        }

        #endregion

        #region BusLoad

        /// <summary>
        /// Restarts the measurement window by taking a new start time and zeroing every slot,
        /// including ALL_PDUS. The checksum counter is reset separately by ClearChecksumErrors.
        /// </summary>
        public void ClearBusLoad()
        {
            lock (csBusLoad)
            {
                APCIGetSystemTime(out ulStartTime);

                for (int a = 0; a <= (int) ApciDef.eTotalBusLoad.ALL_PDUS; a++)
                {
                    ulBusTimeForId[a] = 0;
                    ulNumberOfMessages[a] = 0;
                    ulNumberOfCharacters[a] = 0;
                }
            }
        }

        public void ClearChecksumErrors()
        {
            lock (csBusLoad)
            {
                ulChecksumErrors = 0;
            }
        }

        /// <summary>
        /// wId must not exceed ALL_PDUS, or the array index throws. Each call adds to the id's own
        /// slot and to the ALL_PDUS total. The uint sums wrap silently in the default unchecked
        /// context.
        /// </summary>
        public void UpdateBusLoad(ushort wId, uint ulMessageTime, uint ulMessageLength)
        {
            lock (csBusLoad)
            {
                ulBusTimeForId[wId] += ulMessageTime;
                ulNumberOfMessages[wId]++;
                ulNumberOfCharacters[wId] += ulMessageLength;

                // Update total bus load
                if (wId == (int) ApciDef.eTotalBusLoad.CHECKSUM_ERROR)
                {
                    ulChecksumErrors++;
                }

                ulBusTimeForId[(int) ApciDef.eTotalBusLoad.ALL_PDUS] += ulMessageTime;
                ulNumberOfMessages[(int) ApciDef.eTotalBusLoad.ALL_PDUS]++;
                ulNumberOfCharacters[(int) ApciDef.eTotalBusLoad.ALL_PDUS] += ulMessageLength;
            }
        }

        #endregion

        #region Mailboxes

        /// <summary>
        /// Every message is written to the log whether its checksum is OK or not, but only OK
        /// messages reach the monitor; each mailbox's PutMessage then gets the message regardless
        /// of CsOk.
        /// </summary>
        public virtual void PutMessageToMailboxes(J1587ReceiveMessage message)
        {
            Helper.APCIDEBUG("PutMessageToMailboxes: " + new FormattedArray<byte>(message.Message) + " | " + message.Length + 
                " | " + message.TimeStamp + " | " + Convert.ToBoolean(message.CsOk));

            MyLog.WriteMessage(message.Message, message.Length, message.TimeStamp, Convert.ToBoolean(message.CsOk));
            
            if (Convert.ToBoolean(message.CsOk))
            {
                m_monitor.MsgReceived(message.Message, message.Length);
            }

            // Send data to mailboxes
            for (int a = 0; a < uchHigestMailboxNumber; a++)
            {
                // The lock is taken per slot rather than around the whole loop, so MailboxCreate
                // or MailBoxDelete can run between two slots while one message is being delivered.
                lock (csMailbox)
                {
                    if (MyMailbox[a] != null)
                    {
                        MyMailbox[a].PutMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns 0. The result goes into the caller's BUSSTAT, and wId follows the same
        /// range rule as in UpdateBusLoad.
        /// </summary>
        public byte GetBusStat(ushort wId, BUSSTAT pBusStat)        // Belastning på central CAN buss
        {
            lock (csBusLoad)
            {
                // The elapsed time below is an unsigned difference, so a tick counter that has
                // wrapped since ClearBusLoad still gives the correct interval.
                APCIGetSystemTime(out uint ulSystemTime);

                pBusStat.dPercentBusLoad = 100.0 * ((ulBusTimeForId[wId] * dTimerResolution) + (ulNumberOfMessages[wId] / 0.96)) / ((ulSystemTime - ulStartTime) * 210.0 / 222.0);
                // Truncates to three decimals through an int. For example, 12.34567 becomes iTemp
                // 12345 and then 12.345; a negative value truncates toward zero.
                int iTemp = (int) (pBusStat.dPercentBusLoad * 1000.0);
                pBusStat.dPercentBusLoad = iTemp / 1000.0;

                // The divisor below is characters minus messages, so this branch runs only when
                // characters have been counted; with none counted, the fixed value 500.0 is
                // reported.
                if (ulNumberOfCharacters[wId] != 0)
                {
                    pBusStat.dAvgBitTimeBetweenChars = ((ulBusTimeForId[wId] * dTimerResolution) * 9.6 - 
                        (10.0 * ((double) ulNumberOfCharacters[wId] - (double) ulNumberOfMessages[wId]))) / 
                        ((double) ulNumberOfCharacters[wId] - (double) ulNumberOfMessages[wId]);
                    iTemp = (int) (pBusStat.dAvgBitTimeBetweenChars * 1000.0);
                    pBusStat.dAvgBitTimeBetweenChars = iTemp / 1000.0;
                }
                else
                {
                    pBusStat.dAvgBitTimeBetweenChars = 500.0;
                }

                pBusStat.ulNumberOfChecksumErrors = ulChecksumErrors;
                pBusStat.ulNumberOfMessages = ulNumberOfMessages[wId];
                pBusStat.ulNumberOfCharacters = ulNumberOfCharacters[wId];
                // GetInqueSize comes from the derived port and is read while csBusLoad is held.
                pBusStat.ulInQueueSize = GetInqueSize();
            }
            return 0;
        }

        /// <summary>
        /// Returns 2 for a zero capacity, 1 when all 100 slots are taken, and 0 on success, with
        /// the slot index in puchMailbox. The first free slot wins, so deleted numbers are reused.
        /// </summary>
        public byte MailboxCreate(SemaphoreSlim hSemaphore, uint ulMaxNumberOfMessages, bool bRawMailbox, out byte puchMailbox)
        {
            puchMailbox = 0;

            if (ulMaxNumberOfMessages == 0) return 2;

            lock (csMailbox)
            {
                for (byte a = 0; a < MAX_NUMBER_OF_MAILBOXES; a++)
                {
                    // check if not used
                    if (MyMailbox[a] == null)
                    {
                        // Found a free mailbox
                        // Create mailbox
                        MyMailbox[a] = new MailboxPorted(ulMaxNumberOfMessages, bRawMailbox, hSemaphore, a);
                        // Raises the delivery bound only when the new slot lies beyond it. For
                        // example, with slots 0 and 1 in use the bound is 2; filling slot 2 makes
                        // it 3, while refilling a freed slot 0 leaves it unchanged.
                        if (a >= uchHigestMailboxNumber)
                        {
                            uchHigestMailboxNumber = (byte) (a + 1);
                        }
                        puchMailbox = a;
                        return 0;
                    }
                }
            }

            return 1; // All mailboxes are used
        }

        /// <summary>
        /// Returns 0 when the slot existed and was cleared, and 1 for an out-of-range or empty
        /// slot.
        /// </summary>
        public byte MailBoxDelete(byte uchMailbox)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null)   // Valid mailbox number and mailbox exists
            {
                lock (csMailbox)
                {
                    // Delete mailbox
                    MyMailbox[uchMailbox] = null;

                    // Recalculate uchHigestMailboxNumber
                    for (int a = 0; a < MAX_NUMBER_OF_MAILBOXES; a++)
                    {
                        // The loop leaves the bound at the last occupied index plus one. For
                        // example, with mailboxes 0 and 4 present, deleting 4 makes the bound 1.
                        if (MyMailbox[a] != null)
                        {
                            uchHigestMailboxNumber = (byte) (a + 1);
                        }
                    }
                }
                return 0;
            }

            return 1; // Bad mailbox number or mailbox not used
        }

        /// <summary>
        /// Returns 0 when the mailbox accepts the filter, 1 when its AddFilter refuses it, and 2
        /// for an out-of-range or empty slot.
        /// </summary>
        public byte MailBoxAddFilter(byte uchMailbox, MailboxFilter Filter)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null)   // Valid mailbox number and mailbox exists
            {
                if (MyMailbox[uchMailbox].AddFilter(Filter))
                {
                    return 0;   // Ok
                }
                else
                {
                    return 1;   // Filter already exists
                }
            }
            else
            {
                return 2;       // Can't add filter to mailbox
            }
        }

        /// <summary>
        /// Returns 0 after clearing the mailbox's filters, and 1 for an out-of-range or empty slot.
        /// </summary>
        public byte MailBoxClearFilters(byte uchMailbox)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null)   // Valid mailbox number and mailbox exists
            {
                MyMailbox[uchMailbox].ClearFilters();
                return 0;       // Ok
            }
            else
            {
                return 1;       // Can't clear filters
            }
        }

        /// <summary>
        /// Returns 0 with a message, 1 when the mailbox is empty, and 2 for an out-of-range or
        /// empty slot; Message is null whenever the result is not 0.
        /// </summary>
        public byte MailboxGetNextMessage(byte uchMailbox, out J1587ReceiveMessage Message)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null)
            {
                J1587ReceiveMessage NextMessage = MyMailbox[uchMailbox].GetNextMessage();
                if (NextMessage != null)
                {
                    // The caller receives a new J1587ReceiveMessage built from the dequeued entry,
                    // not that entry itself.
                    Message = new J1587ReceiveMessage(NextMessage);
                }
                else
                {
                    Message = null;
                    return 1;       // No message in mailbox
                }

                if (Message != null)
                {
                    return 0; ;     // Message available !
                }
            }

            Message = null;
            return 2;               // Invalid mailbox !
        }

        /// <summary>
        /// Returns 0 after passing the count to the mailbox, and 1 for an out-of-range or empty
        /// slot.
        /// </summary>
        public byte MailboxSetCount(byte uchMailbox, uint ulCount)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null) // Valid mailbox number and mailbox exists
            {
                // Set counter
                MyMailbox[uchMailbox].SetCount(ulCount);

                return 0; // Ok
            }

            return 1; // Bad mailbox number or mailbox not used
        }
        
        /// <summary>
        /// Returns 0 when the mailbox's IncCount succeeds, 1 when it returns false, and 2 for an
        /// out-of-range or empty slot.
        /// </summary>
        public byte MailboxIncCount(byte uchMailbox)
        {
            if (uchMailbox < MAX_NUMBER_OF_MAILBOXES && MyMailbox[uchMailbox] != null)
            {
                if (MyMailbox[uchMailbox].IncCount())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 2;
            }
        }

        #endregion

        #region Progress
        
        /// <summary>
        /// Passing null turns off progress reporting in SetBaudrateSequence.
        /// </summary>
        public void SetProgress(WriteBlockProgress pProgress)
        {
            m_pProgress = pProgress;
        }

        #endregion

        #region Baudrate

        public void SetBaudrateObject(CBaudrate pBaudrate)
        {
            m_pBaudrate = pBaudrate;
        }

        /// <summary>
        /// Checks only the upper limit, so a rate such as 28800 passes here yet falls into the
        /// default case of the table in SetBaudrateSequence.
        /// </summary>
        public bool IsBaudRateSupported(uint ulBaudRate)
        {
            return ulBaudRate <= 115200;
        }
        
        /// <summary>
        /// Sends a request to the unit identified by uchMID, retries on a timeout or send problem,
        /// and switches the local rate with ChangeBaudRate only when the reply's byte 4 is 9.
        /// </summary>
        public ApciDef.ReturnCode SetBaudrateSequence(ApciDef.ComProps pComStruct, byte uchMID, uint ulBaudrate)
        {
            J1587ReceiveMessage MailboxMessage = null;
            // The two filters differ only in their fourth argument, 226 or 9, the same two values
            // the reply switch below distinguishes.
            MailboxFilter[] pMailboxFilter = new MailboxFilter[] {
                    new MailboxFilter(uchMID, 254, 172, 226, 9999), 
                    new MailboxFilter(uchMID, 254, 172, 9, 9999)
                };

            byte data;
            // Maps the rate to the request's data byte; for example, 19200 gives data 3 and
            // therefore the message 172, 254, MID, 2, 250, 3. Any rate not listed returns the
            // ERR_WLAN code cast to ReturnCode before anything is sent.
            switch (ulBaudrate)
            {
                case 9600:
                    data = 1;
                    break;
                case 14400:
                    data = 2;
                    break;
                case 19200:
                    data = 3;
                    break;
                case 38400:
                    data = 4;
                    break;
                case 57600:
                    data = 5;
                    break;
                case 115200:
                    data = 6;
                    break;
                default:
                    return (ApciDef.ReturnCode) ERR_WLAN;
            }

            J1587SendMessage pMessage = new J1587SendMessage(new byte[] { 172, 254, uchMID, 2, 250, data }, 1);
            byte ucRetryCounter = pComStruct.numberOfRetries;
            // Starting at ERROR_TIMEOUT makes the loop run at least once. If numberOfRetries is 0,
            // nothing is sent and ERROR_TIMEOUT is returned.
            ApciDef.ReturnCode ulRetval = ApciDef.ReturnCode.ERROR_TIMEOUT;
            byte uchMessageCount = 0;

            while ((ulRetval == ApciDef.ReturnCode.ERROR_TIMEOUT || ulRetval == ApciDef.ReturnCode.ERROR_SEND_PROBLEM) && ucRetryCounter > 0)
            {
                if (m_pProgress != null && m_pProgress.IsActive() && m_pProgress.IsTimeStepActive())
                {
                    m_pProgress.UpdateWorkDone();
                
                    // In remaining-work mode the retry counter is not decremented, so the loop
                    // stops only on a result other than a timeout or send problem, or when the
                    // remaining work reaches 0. Otherwise each pass uses up one retry, and the
                    // progress object is told to retry when its work runs out.
                    if (m_pProgress.UseRemainingWork())
                    {
                        if (m_pProgress.GetRemainingWork() == 0)
                        {
                            ucRetryCounter = 0;
                        }
                    }
                    else
                    {
                        ucRetryCounter--;
                        if (m_pProgress.GetRemainingWork() == 0)
                        {
                            m_pProgress.Retry();
                        }
                    }
                }
                else
                {
                    ucRetryCounter--;
                }
                
                ulRetval = SendReceive(pMessage, pComStruct.sendTimeout, pMailboxFilter, 2, pComStruct.receiveTimeout, out MailboxMessage);
                if (m_pProgress != null && m_pProgress.IsActive())
                {
                    // Byte 4 of the request, 250, is reported as the message sent. The
                    // post-incremented counter gives false on the first send and true on every
                    // resend, so progress can tell repeats apart.
                    m_pProgress.MessageSent(pMessage.MessageData[4], Convert.ToBoolean(uchMessageCount++));
                    m_pProgress.UpdateWorkDone();
                }
            }

            if (ulRetval == ApciDef.ReturnCode.NO_ERRORS)
            {
                // Reached only after NO_ERRORS, so MailboxMessage holds the reply. A 9 switches
                // the rate, a 226 is refused, and any other value is logged as unexpected.
                switch (MailboxMessage.Message[4])
                {
                    case 9:
                        if (m_pProgress != null && m_pProgress.IsActive())
                        {
                            m_pProgress.SetBaudrate(ulBaudrate);
                        }
                        // The progress object is told the new rate before the derived
                        // ChangeBaudRate runs, so it has already been informed even when the
                        // switch fails and ERROR_WRONG_BAUD_RATE is returned.
                        if (ChangeBaudRate(ulBaudrate) != ApciDef.ReturnCode.NO_ERRORS)
                        {
                            return ApciDef.ReturnCode.ERROR_WRONG_BAUD_RATE;
                        }
                        break;
                    case 226:
                        return ApciDef.ReturnCode.ERROR_SEQUENCE_NOT_ALLOWED;
                    default:
                        MyLog.InsertUnexpectedError("M1023 C0001", MailboxMessage.Message[4]);
                        return ApciDef.ReturnCode.RETURN_VALUE_ERROR;
                }
            }
            return ulRetval;
        }

        /// <summary>
        /// Forwards a rate change requested from the ECU side to the registered CBaudrate; with
        /// none registered, it reports NO_ERRORS.
        /// </summary>
        internal ApciDef.ReturnCode BaudrateChangeByECU(uint ulBaudRate)
        {
            if (m_pBaudrate != null)
            {
                return m_pBaudrate.SetClient(ulBaudRate);
            }
            else
            {
                return ApciDef.ReturnCode.NO_ERRORS;
            }
        }

        #endregion

        #region Callbacks

        public void RegisterReconnectCallback(ReconnectingCallback callback)
        {
            m_reconnectCallback = callback;
        }

        /// <summary>
        /// With no callback registered, the null-conditional call makes this a no-op.
        /// </summary>
        public void CallReconnectCallback()
        {
            m_reconnectCallback?.Invoke();
        }

        #endregion

        /// <summary>
        /// Always returns 0 and has no effect.
        /// </summary>
        public byte CancelKeyEvent()
        {
            return 0;
        }

        public abstract ApciDef.ReturnCode EnterEOLMode();

        public abstract ApciDef.ReturnCode LeaveEOLMode();

        public abstract ApciDef.ReturnCode Set_KeyOn(uint timeout, bool fromRtKeyOnThread = false);

        public abstract ApciDef.ReturnCode Set_KeyOff();

        public abstract void InternalGetCommunicationStatus(byte uchClear, ref ApciDef.ComStatus pComStatusStruct);

        public abstract ApciDef.ReturnCode GetReasonForNoDSR(ref uint pulReason, ref uint pulComProvider, System.Text.StringBuilder pszReasonText);

        public abstract void InternalGetCommunicationStatusForLogin(ref ApciDef.ComStatus pComStatusStruct);
        
        public abstract ApciDef.ReturnCode SetSendTimeout(J1587SendMessage Message, uint timeout);

        public abstract ApciDef.ReturnCode SendMessage(J1587SendMessage Message);

        public abstract ApciDef.ReturnCode SendReceive(J1587SendMessage InSendMessage, uint ulSendTimeout, MailboxFilter pMailboxFilter, uint ulReceiveTimeout, out J1587ReceiveMessage MailboxMessage);

        /// <summary>
        /// SetBaudrateSequence relies on this overload, passing two filters and taking the reply
        /// from MailboxMessage.
        /// </summary>
        public abstract ApciDef.ReturnCode SendReceive(J1587SendMessage InSendMessage, uint ulSendTimeout, MailboxFilter[] pMailboxFilter, byte uchNumberOfMailboxFilters, uint ulReceiveTimeout, out J1587ReceiveMessage MailboxMessage);

        public abstract ApciDef.ReturnCode ChangeBaudRate(uint ulBaudRate);

        /// <summary>
        /// Gives access to the monitor that PutMessageToMailboxes feeds with checksum-OK messages.
        /// </summary>
        internal CMonitor Monitor => m_monitor;

        protected abstract uint GetInqueSize();
    }
}
