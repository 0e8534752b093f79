/*
 * Logs a diagnostic tool in and out of control units addressed by a one-byte MID, and keeps
 * per-MID arrays of the last known login type, area and workshop fingerprint so that LoginECU can
 * answer a repeated request without bus traffic. LoginECU checks the link status and returns early
 * on a matching cached login. Otherwise it logs out whatever type is recorded and dispatches to
 * one LoginSpecific method per type. Each of those sends one request with retries and switches on
 * the reply code: success, a different login held, a seed that leads on to EncryptedLogin, or a
 * security violation that leads to LogoutECUAllAreasReLogin. That method tries four logout command
 * families in turn and calls RetryLogin with the recursion flag set, so a second violation ends
 * the chain instead of recursing again.
 */
using System;
using System.Linq;
using System.Text;

namespace Torronix.ApciPlus.ApciWrapper
{
    /*
     * Everything related to the ECU login. 
     */
    internal class Login : IDisposable
    {
        //Login Type
        public const int DONTKNOW = 0x00;
        /// <summary>
        /// Login type codes stored per MID in _Type and sent as the type byte of the encrypted
        /// login request, where EncryptedLogin also compares the type echoed back with them.
        /// DONTKNOW (zero) means the state is unknown, for example after a failed logout, a lost
        /// link or ClearLoginState. NONE is written only after a logout the unit confirmed.
        /// </summary>
        public const int EEPROMMASTER = 0x01;
        public const int EEPROMREAD = 0x02;
        public const int EEPROMREADWRITE = 0x03;
        public const int RAM = 0x04;
        public const int FLASH = 0x05;
        public const int ON_VEHICLE_TEST = 0x06;
        public const int OFF_VEHICLE_TEST = 0x07;
        public const int RAM_BROADCASTING = 0x08;
        public const int FLASHREAD = 0x09;
        /// <summary>
        /// LoginECU skips the pre-login logout for NONE just as it does for zero, and
        /// ExternalLogoutECU returns OK for NONE without sending anything, because a confirmed
        /// logout needs no second one.
        /// </summary>
        public const int NONE = 0x0A;

        /*
         * Variables
         */
        private Torronix.ApciPlus.ApciWrapper.Communication.Port MyPort;
        /// <summary>
        /// Created by the constructor and released in Dispose. Every LoginSpecific method writes an
        /// unexpected reply code here under its own tag before returning ERROR, so the tag shows
        /// which request got the reply.
        /// </summary>
        private Torronix.ApciPlus.ApciWrapper.Log MyLog;
        /// <summary>
        /// Optional progress sink shared by every login and logout method. It stays null until
        /// SetProgress is called, and every use first checks for null and IsActive, so logins work
        /// the same without one.
        /// </summary>
        private Torronix.ApciPlus.ApciWrapper.Swdl.WriteBlockProgress m_pProgress = null;

        /// <summary>
        /// Last login type per MID. The array has 256 entries, so every possible byte MID is a
        /// valid index and no bounds check is needed. LoginECU, LogoutECU, ExternalLogoutECU and
        /// ClearLoginState are the only writers.
        /// </summary>
        private byte[] _Type = new byte[256];
        /// <summary>
        /// Area byte recorded with the last successful login per MID. EEPROM read and read/write
        /// store the requested area, RAM and FLASH store 0xFF, FLASHREAD stores 0xFE and the rest
        /// store zero. LoginECU compares it only for the two EEPROM read types.
        /// </summary>
        private byte[] Area = new byte[256];
        /// <summary>
        /// Fingerprint last returned by each unit, filled by read, read/write and encrypted logins.
        /// Slots stay null until such a login succeeds. LoginECU copies field values out of the
        /// slot on its cached path instead of handing out the stored object.
        /// </summary>
        private ApciDef.Fingerprint[] SavedFingerPrintStruct = new ApciDef.Fingerprint[256];
        /// <summary>
        /// Fixed width of the fingerprint field on the wire: GetFingerPrint always reads exactly
        /// this many bytes, and SetFingerPrintInMessage always writes exactly this many, truncating
        /// or zero-padding the text.
        /// </summary>
        private const int MaxFingerPrintSize = 7;

        /* Login Specific EEPROM */
        private ApciDef.ReturnCode LoginSpecificEEPROMMaster(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, bool bRecursion)
        {
            // Sends the plain EEPROM master login and maps the reply: 0xE9 means a login is
            // already held, 0x3E is success, 0xEE carries a seed for EncryptedLogin, and 0xE2
            // starts the logout-and-retry path unless bRecursion is set. Unlike its siblings, its
            // retry loop also drives the time-step progress reporting.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;
            // Counts sends so that MessageSent gets false for the first attempt and true for every
            // repeat.
            uint sentCount = 0;

            // Each filter names uchMID and one reply code, and the switch below has one case per
            // filter. Adding a reply code means adding both a filter and a case and raising the
            // count passed to SendReceive.
            pFilter = new MailboxFilter[]
            {
        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0x3E, 9999),	//Check login structure
		new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            // Seven bytes in all. The length byte counts the bytes after it, so 0x03 covers the
            // command and the two password bytes: 7 minus 4 header and length bytes is 3.
            byte[] Data = new byte[]
            {
                0xAC, 0xFE, uchMID,					//MessageHeader
                0x03,					            //Message Length
                0x3D,					            //Login request
                uchPWH,					            //PasswordH
                uchPWL					            //PasswordL
            };

            // Starting at BAD_MSG makes the loop run at least once when retries are allowed. With
            // numberOfRetries at zero no message is sent and BAD_MSG is returned unchanged.
            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            // Only assigned by the security-violation branch, which returns it directly on
            // success.
            RetryReturnCode = ApciDef.ReturnCode.RETURNCODE_OK;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Remaining attempts. The byte type matches numberOfRetries, and the loop test stops
            // it at zero, so it never wraps.
            i = pComStruct.numberOfRetries;
            // Only BAD_MSG and TIMEOUT_ECU are retried. Any other code, success or error, ends the
            // loop at once and is handled below.
            while ((ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && (i > 0))
            {
                // The fourth argument, 0x04, equals the number of filters in pFilter.
                // ReceiveMessage is set on every pass, so after the loop it holds the reply to the
                // last attempt.
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                // Reports the command byte of the request (MessageData[4]) and whether this send
                // is a repeat.
                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], sentCount++ != 0);

                // With time-step progress active the attempt counter is not decremented. The loop
                // then keeps sending until a non-retryable reply arrives or GetRemainingWork
                // reaches zero. For example, with numberOfRetries 3, an unanswered unit is retried
                // for as long as the progress object reports work left, not three times.
                if (null != m_pProgress && m_pProgress.IsActive() && m_pProgress.IsTimeStepActive())
                {
                    if (m_pProgress.GetRemainingWork() == 0)
                        i = 0;
                }
                else
                {
                    // Without time-step progress each attempt uses one retry: numberOfRetries 3
                    // gives at most three sends.
                    i--;
                }

                // Work done is advanced once per attempt, whether it succeeded or not.
                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.UpdateWorkDone();
            }

            // The reply is read only on OK. Timeouts, BAD_MSG after the last attempt and any other
            // code from SendReceive are returned unchanged at the end.
            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                // OK without a message can't be classified, so it is reported as a plain error.
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }
                // Message[4] is the reply code, after three header bytes and the length byte at
                // index 3.
                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Only the master login maps 0xE9 to ALREADY_LOGGED_IN. The other
                            // types map it to their own DIFFERENT_LOGIN code.
                            return ApciDef.ReturnCode.RETURNCODE_ALREADY_LOGGED_IN;
                        }
                    case 0xE2:
                        {
                            // bRecursion is true only when this call came from RetryLogin.
                            // Stopping here keeps a violation during the retry from starting
                            // another full logout round, which would otherwise recurse without
                            // limit.
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // Area zero, no fingerprints and isEncrypted false, so RetryLogin
                            // resends this same plain master request after each successful logout.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)EEPROMMASTER, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            // Any failed retry is reported as a violation, so the underlying code
                            // from the retry is not passed up.
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0x3E:
                        {
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            // A seed reply must carry length byte 6. Any other length is refused
                            // before the encrypted step is attempted.
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid Login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }
                            // Skip(5) hands every byte after the reply code to EncryptedLogin as
                            // seed data. The area passed here, zero, is what the unit's echoed
                            // area must equal in the success reply.
                            return EncryptedLogin((byte)EEPROMMASTER, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag before ERROR
                            // is returned.
                            MyLog.InsertUnexpectedError("M5004 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            // Reached when the exchange failed, for example TIMEOUT_ECU after all retries or
            // BAD_MSG when no attempt was made.
            return ApciReturnCode;
        }

        /* Login Specific EEPROM Read */
        private ApciDef.ReturnCode LoginSpecificEEPROMRead(byte uchMID, byte uchArea, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pOutFingerPrintStruct, bool bRecursion)
        {
            // Plain EEPROM read login for one area. On success (0xE7) the reply carries the unit's
            // stored fingerprint, which is decoded into pOutFingerPrintStruct and saved for this
            // MID so that LoginECU's cached path can return it later.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                    new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		            new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		            new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE7, 9999),	//Check login structure
		            new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            // Eight bytes. The length byte 0x04 counts the command, the area byte and the two
            // password bytes.
            byte[] Data = new byte[]
            {
                0xAC, 0xFE, uchMID,					//MessageHeader
                0x04,					            //Message Length
                0x39,					            //Login request
                uchArea,
                uchPWH,					            //PasswordH
                uchPWL					            //PasswordL
            };

            // As in every sender here, BAD_MSG starts the loop, and zero retries returns it
            // without any send.
            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Plain counted retries with no time-step handling: numberOfRetries 3 allows at most
            // three sends.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                // The repeat flag is false on the first pass, when i still equals numberOfRetries,
                // and true after that.
                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the read-specific code so that
                            // callers can tell which request met it.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_EEPROM_READ;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The area and the output fingerprint are passed on, so a retry that
                            // succeeds fills pOutFingerPrintStruct just as a direct success would.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)EEPROMREAD, uchMID, uchArea, uchPWH, uchPWL, pComStruct, null, pOutFingerPrintStruct, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xE7:
                        {
                            // Reply layout: seven fingerprint bytes at 6 to 12, then day at 13,
                            // month at 14 and year at 15. pOutFingerPrintStruct is written without
                            // a null check, so callers of this login type must supply one.
                            pOutFingerPrintStruct.value = GetFingerPrint(ReceiveMessage.Message, 6);
                            // The day arrives divided by four: byte 8 gives 32.
                            // LoginSpecificEEPROMReadWrite divides by four, rounded up, when
                            // sending.
                            pOutFingerPrintStruct.day = (byte)(ReceiveMessage.Message[13] * 4);
                            pOutFingerPrintStruct.month = ReceiveMessage.Message[14];
                            // The year is offset by 15 modulo 100: byte 9 gives 24, and byte 90
                            // gives 5. This undoes the +85 applied when sending.
                            pOutFingerPrintStruct.year = (byte)((ReceiveMessage.Message[15] + 15) % 100);
                            // The saved slot holds the same object the caller passed, so later
                            // changes the caller makes to it also show in LoginECU's cached
                            // answer.
                            SavedFingerPrintStruct[uchMID] = pOutFingerPrintStruct;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }
                            // Seed reply: continues with an encrypted read login for the same area
                            // and output fingerprint.
                            return EncryptedLogin((byte)EEPROMREAD, uchMID, uchArea, uchPWH, uchPWL, pComStruct, null, pOutFingerPrintStruct, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag before ERROR
                            // is returned.
                            MyLog.InsertUnexpectedError("M5005 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /// <summary>
        /// Decodes exactly seven bytes starting at index as ISO-8859-1. That encoding maps each
        /// byte to one character, so the result is always seven characters, with zero bytes kept as
        /// '\0'. It throws if fewer than seven bytes remain after index.
        /// </summary>
        private string GetFingerPrint(byte[] fingerPrint, int index) { 
            return Encoding.GetEncoding("ISO-8859-1").GetString(fingerPrint, index, MaxFingerPrintSize);
        }
        
        /// <summary>
        /// Writes a fingerprint string into a fixed seven-byte field. "AB12" becomes A, B, 1, 2
        /// followed by three zero bytes, and a nine-character string loses its last two characters.
        /// A null string throws from GetBytes.
        /// </summary>
        private void SetFingerPrintInMessage(string fingerPrint, byte[] message, int index) { 
            byte[] byteFingerPrint = Encoding.GetEncoding("ISO-8859-1").GetBytes(fingerPrint);
            // The shorter of the encoded length and seven bytes is copied.
            var size = byteFingerPrint.Length > MaxFingerPrintSize ? MaxFingerPrintSize : byteFingerPrint.Length;
            // The new array is zero-filled, which supplies the padding for short fingerprints.
            var temp = new byte[7];
            Array.Copy(byteFingerPrint, 0, temp, 0, size);
            // Always seven bytes, so message must have at least index plus seven bytes.
            Array.Copy(temp, 0, message, index, MaxFingerPrintSize);
        }

        /* Login Specific EEPROM Read/Write */
        private ApciDef.ReturnCode LoginSpecificEEPROMReadWrite(byte uchMID, byte uchArea, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pInFingerPrintStruct, ApciDef.Fingerprint pOutFingerPrintStruct, bool bRecursion)
        {
            // Plain EEPROM read/write login that sends the caller's fingerprint with the request.
            // On 0xE6 it decodes the fingerprint the unit returns and records it for this MID.
            // pInFingerPrintStruct is dereferenced unconditionally, so it must not be null.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE6, 9999),	//Check login structure
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            //Data[8] - Fingerprint
            //Data[15] - FingerprintDate, /4 when sent *4 when received
            //Data[16] - FingerprintMonth
            //Data[17] - FingerprintYear, +85 when sent, +15 when received

            byte[] Data = new byte[18];

            Data[0] = 0xAC;
            Data[1] = 0xFE;
            Data[2] = uchMID;
            // 0x0E is 14, the bytes after the length byte in this 18-byte request: command, area,
            // two password bytes, seven fingerprint bytes and three date bytes.
            Data[3] = 0x0E;
            Data[4] = 0x38;
            Data[5] = uchArea;
            Data[6] = uchPWH;
            Data[7] = uchPWL;

            // The fingerprint fills Data[8] to Data[14], ahead of the three date bytes.
            SetFingerPrintInMessage(pInFingerPrintStruct.value, Data, 8);

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            RetryReturnCode = ApciDef.ReturnCode.RETURNCODE_OK;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // The day is sent as day divided by four, rounded up: day 30 gives 33/4 = 8, and 8
            // reads back as 32 on the receive side. Days 1 to 4 all send 1.
            SendMessage.MessageData[15] = (byte)((pInFingerPrintStruct.day + 3) / 4);
            SendMessage.MessageData[16] = pInFingerPrintStruct.month;
            // The year is sent offset by 85 modulo 100: year 24 gives 109 % 100 = 9, and the
            // receive side turns 9 back into 24.
            SendMessage.MessageData[17] = (byte)((pInFingerPrintStruct.year + 85) % 100);

            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }
                // Reply code at Message[4]. The cases match the four filters above.
                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the read/write-specific code.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_EEPROM_READWRITE;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // Both fingerprints travel into the retry, so the re-sent request
                            // carries the same input fingerprint.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)EEPROMREADWRITE, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xE6:
                        {
                            // A new Fingerprint is built from the reply layout: seven bytes at 6,
                            // day times four, month, year plus 15. Its field values are then
                            // copied into a separate saved object, so the saved slot shares no
                            // reference with it.
                            pOutFingerPrintStruct = new ApciDef.Fingerprint();
                            pOutFingerPrintStruct.value = GetFingerPrint(ReceiveMessage.Message, 6);
                            pOutFingerPrintStruct.day = (byte)(ReceiveMessage.Message[13] * 4);
                            pOutFingerPrintStruct.month = ReceiveMessage.Message[14];
                            pOutFingerPrintStruct.year = (byte)((ReceiveMessage.Message[15] + 15) % 100);

                            SavedFingerPrintStruct[uchMID] = new ApciDef.Fingerprint();
                            SavedFingerPrintStruct[uchMID].value = pOutFingerPrintStruct.value;
                            SavedFingerPrintStruct[uchMID].day = pOutFingerPrintStruct.day;
                            SavedFingerPrintStruct[uchMID].month = pOutFingerPrintStruct.month;
                            SavedFingerPrintStruct[uchMID].year = pOutFingerPrintStruct.year;

                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }
                            // Seed reply: continues with an encrypted read/write login that
                            // forwards both fingerprints.
                            return EncryptedLogin((byte)EEPROMREADWRITE, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5006 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }


        /* Login Specific RAM */
        private ApciDef.ReturnCode LoginSpecificRAM(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, bool bRecursion)
        {
            // Plain RAM login, where 0xDA is success. It sends the same command byte and expects
            // the same success code as LoginSpecificFLASH. The two differ only in their
            // DIFFERENT_LOGIN code, the area given to EncryptedLogin and the type LoginECU records
            // afterwards.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xDA, 9999),	//Check login structure
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            // Seven bytes: the same layout as the master login, with command 0x40.
            byte[] Data = new byte[]
            {
                0xAC, 0xFE, uchMID,					//MessageHeader
                0x03,					            //Message Length
                0x40,					            //Login request
                uchPWH,					            //PasswordH
                uchPWL					            //PasswordL
            };

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Counted retries, with a repeat flag for progress reporting as in the read login.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported as a different RAM login.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_RAM;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The retry resends this plain RAM request after each successful
                            // logout.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)RAM, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xDA:
                        {
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }

                            // Area 0xFF is what EncryptedLogin requires the unit to echo back.
                            // LoginECU also records 0xFF as the area after a RAM login.
                            return EncryptedLogin((byte)RAM, uchMID, 0xFF, uchPWH, uchPWL, pComStruct, null, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5007 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /* Login Specific On Vehicle Test */
        private ApciDef.ReturnCode LoginSpecificOnVehicleTest(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pInFingerPrintStruct, bool bRecursion)
        {
            // Plain on-vehicle test login carrying a fingerprint. Success (0xE3) is accepted
            // without reading anything from the reply. Unlike the EEPROM read/write login, the
            // day, month and year are sent unscaled, and the loop makes no progress calls.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;
            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE3, 9999),	//Check login structure
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            //Data[7] - Fingerprint
            //Data[14] - FingerprintDate
            //Data[15] - FingerprintMonth
            //Data[16] - FingerprintYear

            byte[] Data = new byte[17];

            // Seventeen bytes. Length 0x0D (13) covers the command, two password bytes, seven
            // fingerprint bytes and three date bytes.
            Data[0] = 0xAC;
            Data[1] = 0xFE;
            Data[2] = uchMID;
            Data[3] = 0x0D;
            Data[4] = 0x33;
            Data[5] = uchPWH;
            Data[6] = uchPWL;

            // The fingerprint occupies Data[7] to Data[13]. pInFingerPrintStruct must not be null
            // here.
            SetFingerPrintInMessage(pInFingerPrintStruct.value, Data, 7);

            // Sent as stored, with no divide-by-four or +85 adjustment.
            Data[14] = pInFingerPrintStruct.day;
            Data[15] = pInFingerPrintStruct.month;
            Data[16] = pInFingerPrintStruct.year;

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);
            // Counted retries only. No progress reporting happens for this login type.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);
            }
            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the on-vehicle code.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_ON_VEHICLE_TEST;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The input fingerprint is forwarded so the retried request is
                            // identical.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)ON_VEHICLE_TEST, uchMID, 0, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }

                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xE3:
                        {
                            //Don't even bother to check fingerprint.  If ECU didn't return unsuccessful, it was valid.
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid login 
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }

                            // Seed reply: continues with an encrypted on-vehicle login with area
                            // zero and no output fingerprint.
                            return EncryptedLogin((byte)ON_VEHICLE_TEST, uchMID, 0, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5008 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }


        /* Login Specific Off Vehicle Test */
        private ApciDef.ReturnCode LoginSpecificOffVehicleTest(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pInFingerPrintStruct, bool bRecursion)
        {
            // Off-vehicle test login. It mirrors the on-vehicle one except for the first header
            // byte (0x6F), the command (0x2B) and the third field of the first three filters. The
            // seed filter keeps 0xAC, the same value every other seed filter uses.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0x6F, 0xE9, 9999),	//Error code
                new MailboxFilter((ushort)uchMID, 0xFE, 0x6F, 0xE2, 9999),	//Security violation
                new MailboxFilter((ushort)uchMID, 0xFE, 0x6F, 0xE3, 9999),	//Check login structure
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            //Data[7] - Fingerprint
            //Data[14] - FingerprintDate
            //Data[15] - FingerprintMonth
            //Data[16] - FingerprintYear

            byte[] Data = new byte[17];

            // LogoutECU uses the same 0x6F as the sending byte when it logs out this type, so the
            // two stay paired.
            Data[0] = 0x6F;
            Data[1] = 0xFE;
            Data[2] = uchMID;
            Data[3] = 0x0D;
            Data[4] = 0x2B;
            Data[5] = uchPWH;
            Data[6] = uchPWL;

            SetFingerPrintInMessage(pInFingerPrintStruct.value, Data, 7);

            // Sent unscaled, as in the on-vehicle login.
            Data[14] = pInFingerPrintStruct.day;
            Data[15] = pInFingerPrintStruct.month;
            Data[16] = pInFingerPrintStruct.year;

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Counted retries without progress reporting.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);
            }
            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the off-vehicle code.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_OFF_VEHICLE_TEST;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The retry resends the same fingerprint with the off-vehicle request.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)OFF_VEHICLE_TEST, uchMID, 0, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }

                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xE3:
                        {
                            //Don't even bother to check fingerprint.  If ECU didn't return unsuccessful, it was valid.
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid login 
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }

                            // Seed reply: continues through EncryptedLogin, whose request always
                            // starts with 0xAC and carries OFF_VEHICLE_TEST as its type byte.
                            return EncryptedLogin((byte)OFF_VEHICLE_TEST, uchMID, 0, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5009 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /* Login Specific Flash read */
        private ApciDef.ReturnCode LoginSpecificFLASHRead(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, bool bRecursion)
        {
            // Plain flash-read login with command 0x3F, where 0xD9 is success. The rest follows
            // the same pattern as the RAM login.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xD9, 9999),	//Check login structure
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            byte[] Data = new byte[]
            {
                0xAC, 0xFE, uchMID,					//MessageHeader
                0x03,					            //Message Length
                0x3F,					            //Login request
                uchPWH,					            //PasswordH
                uchPWL					            //PasswordL
            };

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Counted retries with the repeat flag for progress reporting.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }
                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the flash-read code.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_FLASH_READ;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The retry resends this plain flash-read request.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)FLASHREAD, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xD9:
                        {
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid Login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }
                            // Area 0xFE must be echoed back by the unit, and LoginECU records 0xFE
                            // after a flash-read login.
                            return EncryptedLogin((byte)FLASHREAD, uchMID, 0xFE, uchPWH, uchPWL, pComStruct, null, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5013 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /// <summary>
        /// Plain flash login. Its request bytes and success code are identical to the RAM login, so
        /// the unit's reply alone doesn't show which of the two was meant. The caller's type
        /// decides what is recorded.
        /// </summary>
        private ApciDef.ReturnCode LoginSpecificFLASH(byte uchMID, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, bool bRecursion)
        {
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xDA, 9999),	//Check login structure
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEE, 9999)	//Encrypted seed
            };

            byte[] Data = new byte[]
            {
                0xAC, 0xFE, uchMID,					//MessageHeader
                0x03,					            //Message Length
                0x40,					            //Login request
                uchPWH,					            //PasswordH
                uchPWL					            //PasswordL
            };

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            // Counted retries with the repeat flag for progress reporting.
            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x04, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Another login is held, reported with the flash code.
                            return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_FLASH;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // The retry resends this plain flash request.
                            RetryReturnCode = LogoutECUAllAreasReLogin((byte)FLASH, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, null, false);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xDA:
                        {
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xEE:
                        {
                            if (ReceiveMessage.Message[3] != 0x06)
                            {
                                //Invalid Login
                                return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                            }
                            // Area zero here is what the echoed area byte in the encrypted success
                            // reply is checked against.
                            return EncryptedLogin((byte)FLASH, uchMID, 0, uchPWH, uchPWL, pComStruct, null, null, false, ReceiveMessage.Message.Skip(5).ToArray());
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5012 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }


        /* Encrypted Login */
        private ApciDef.ReturnCode EncryptedLogin(byte uchType, byte uchMID, byte uchArea, byte uchPWH, byte uchPWL, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pInFingerPrintStruct, ApciDef.Fingerprint pOutFingerPrintStruct, bool bRecursion, byte[] puchEncryptionData)
        {
            // Second step of a seed login. The unit's seed and the plain password go to the
            // communication broker, which returns a derived password pair. That pair is sent with
            // the type, area and a fingerprint. Success (0xEF) counts only when the reply echoes
            // the same type and area.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ReturnCode RetryReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte passwordL;
            byte passwordH;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE9, 9999),	//Error code
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xE2, 9999),	//Security violation
		        new MailboxFilter((ushort)uchMID, 0xFE, 0xAC, 0xEF, 9999)	//Login successful
            };
			
			// The broker computes the password from uchPWH, uchPWL and the seed bytes that
			// followed the reply code. Only the two derived bytes leave this call.
			Torronix.ApciPlus.CommunicationBroking.CommunicationBroker.Instance.CalculateTea2EncryptedLoginInternal(
				uchPWH,
				uchPWL,
				puchEncryptionData,
				out passwordL,
				out passwordH);

            // Nineteen bytes. Length 0x0F (15) covers the command, type, area, two password bytes,
            // seven fingerprint bytes and three date bytes.
            byte[] Data = new byte[19];

            Data[0] = 0xAC;
            Data[1] = 0xFE;
            Data[2] = uchMID;
            Data[3] = 0x0F;
            Data[4] = 0x28;
            Data[5] = uchType;
            Data[6] = uchArea;
            // Low byte first, the opposite order to the plain requests, which send PasswordH
            // before PasswordL.
            Data[7] = passwordL;
            Data[8] = passwordH;

            //Data[9-15] Fingerprint
            //Data[16] - FingerprintDate, /4 when sent *4 when received
            //Data[17] - FingerprintMonth
            //Data[18] - FingerprintYear, +85 when sent, +15 when received
            //Without an input fingerprint an empty fingerprint is sent in the encrypted login message.
			if (pInFingerPrintStruct != null)
			{ 
				// Same encoding as the read/write login: day divided by four rounded up (30 gives
				// 8), year plus 85 modulo 100 (24 gives 9).
				SetFingerPrintInMessage(pInFingerPrintStruct.value, Data, 9);
				Data[16] = (byte)((pInFingerPrintStruct.day + 3) / 4);
				Data[17] = pInFingerPrintStruct.month;
				Data[18] = (byte)((pInFingerPrintStruct.year + 85) % 100);
			}			
			else
			{
				// Seven spaces fill the whole field, so no zero padding occurs, and the date bytes
				// are zero.
				SetFingerPrintInMessage("       ", Data, 9);
                Data[16] = 0;
                Data[17] = 0;
                Data[18] = 0;
			}

            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            RetryReturnCode = ApciDef.ReturnCode.RETURNCODE_OK;

            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                // Three filters, so the count passed is 0x03.
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x03, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                if (null == ReceiveMessage)
                {
                    return ApciDef.ReturnCode.RETURNCODE_ERROR;
                }

                switch (ReceiveMessage.Message[4])
                {
                    case 0xE9:
                        {
                            // Maps "another login held" to the same code the matching plain method
                            // returns, so callers see one code per type whether or not the seed
                            // path was taken.
                            switch (uchType)
                            {
                                case (byte)EEPROMMASTER:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_ALREADY_LOGGED_IN;
                                    }
                                case (byte)EEPROMREAD:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_EEPROM_READ;
                                    }
                                case (byte)EEPROMREADWRITE:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_EEPROM_READWRITE;
                                    }
                                case (byte)RAM:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_RAM;
                                    }
                                case (byte)FLASH:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_FLASH;
                                    }
                                case (byte)ON_VEHICLE_TEST:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_ON_VEHICLE_TEST;
                                    }
                                case (byte)OFF_VEHICLE_TEST:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_OFF_VEHICLE_TEST;
                                    }
                                case (byte)FLASHREAD:
                                    {
                                        return ApciDef.ReturnCode.RETURNCODE_DIFFERENT_LOGIN_FLASH_READ;
                                    }
                            }
                            // A type outside the eight login types is logged with the type value
                            // and reported as an error.
                            MyLog.InsertUnexpectedError("M5011 C0001", uchType);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                    case 0xE2:
                        {
                            if (true == bRecursion)
                            {
                                return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                            }
                            // isEncrypted true makes RetryLogin go straight back to EncryptedLogin
                            // with the same seed bytes, which are reused after each successful
                            // logout rather than requested anew.
                            RetryReturnCode = LogoutECUAllAreasReLogin(uchType, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, puchEncryptionData, true);

                            if (RetryReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                            {
                                return RetryReturnCode;
                            }
                            return ApciDef.ReturnCode.RETURNCODE_SECURITY_VIOLATION;
                        }
                    case 0xEF: //Login successful
                        {
                            // Both echoed bytes must match. For example, a RAM login sends area
                            // 0xFF, so a reply with zero at Message[6] returns WRONG_LOGIN_AREA
                            // even though the code was 0xEF.
                            if (ReceiveMessage.Message[5] != uchType || ReceiveMessage.Message[6] != uchArea)
                            {
                                //Access violation
                                return ApciDef.ReturnCode.RETURNCODE_WRONG_LOGIN_AREA;
                            }
                            // This reply layout is one byte later than the plain read reply: seven
                            // fingerprint bytes at 7 to 13, day at 14, month at 15 and year at 16,
                            // using the same times-four and plus-15 decoding.
                            if (pOutFingerPrintStruct != null)
                            {
                                pOutFingerPrintStruct.value = GetFingerPrint(ReceiveMessage.Message, 7);
                                pOutFingerPrintStruct.day = (byte)(ReceiveMessage.Message[14] * 4);
                                pOutFingerPrintStruct.month = ReceiveMessage.Message[15];
                                pOutFingerPrintStruct.year = (byte)((ReceiveMessage.Message[16] + 15) % 100);
                                // The saved slot shares the caller's object, as in the plain read
                                // login.
                                SavedFingerPrintStruct[uchMID] = pOutFingerPrintStruct;
                            }
							else
							{
								// Without an output fingerprint, a blank entry is stored so that
								// the slot for this MID is never left null after an encrypted
								// success.
								SavedFingerPrintStruct[uchMID] = new ApciDef.Fingerprint();
								SavedFingerPrintStruct[uchMID].value = "       ";
								SavedFingerPrintStruct[uchMID].day = 0;
								SavedFingerPrintStruct[uchMID].month = 0;
								SavedFingerPrintStruct[uchMID].year = 0;                                
							}


                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    default:
                        {
                            MyLog.InsertUnexpectedError("M5011 C0002", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /* Logoff Specific */
        private ApciDef.ReturnCode LogoutSpecific(byte uchMID, byte uchSendMID, byte uchCommand, ApciDef.ComProps pComStruct)
        {
            // Sends a one-byte logout command. uchSendMID appears both as Data[0] and as the third
            // field of the filters, so LogoutECU can pair each command with the header byte its
            // login used.
            MailboxFilter[] pFilter;           //Ignore response from MID 0
            ApciDef.ReturnCode ApciReturnCode;
            J1587ReceiveMessage ReceiveMessage = null;
            byte i;

            pFilter = new MailboxFilter[]
            {
                new MailboxFilter((ushort)uchMID, 0xFE, (ushort)uchSendMID, 0x09, 9999),	//Error Code, Logout successfull
                new MailboxFilter((ushort)uchMID, 0xFE, (ushort)uchSendMID, 0xE2, 9999)	    //Violation
            };

            // Five bytes. Length 0x01 covers only the command byte.
            byte[] Data = new byte[]
            {
                uchSendMID, 0xFE, uchMID,                           //MessageHeader
                0x01,                               //Message Length
                uchCommand                          //Data[4]
            };
			
            ApciReturnCode = ApciDef.ReturnCode.RETURNCODE_BAD_MSG;
            J1587SendMessage SendMessage = new J1587SendMessage(Data, 1);

            for (i = pComStruct.numberOfRetries; (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_BAD_MSG || ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU) && i > 0; i--)
            {
                // Two filters, so the count passed is 0x02.
                ApciReturnCode = MyPort.SendReceive(SendMessage, pComStruct.sendTimeout, pFilter, 0x02, pComStruct.receiveTimeout, out ReceiveMessage);

                if (null != m_pProgress && m_pProgress.IsActive())
                    m_pProgress.MessageSent(SendMessage.MessageData[4], (i < pComStruct.numberOfRetries) ? true : false);
            }

            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                // A reply of any length other than 5 is reported as INVALID_PARAMETERS.
                // LogoutECUAllAreasReLogin treats that as skippable and moves on to the next
                // logout family.
                if (null == ReceiveMessage || 5 != ReceiveMessage.Length)
                {
                    return ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS;
                }
                switch (ReceiveMessage.Message[4])
                {
                    case 0x09:
                        {
                            //reset to the default baudrate after a successful logout
                            MyPort.BaudrateChangeByECU(Torronix.ApciPlus.ApciWrapper.Communication.CBaudrate.GetDefaultBaudrate());
                            // Success also resets the port to the default baud rate (just above)
                            // before OK is returned.
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                    case 0xE2:
                        {
                            // 0xE2 on logout is reported as LOGIN_IN_PROGRESS, another code that
                            // LogoutECUAllAreasReLogin skips past.
                            return ApciDef.ReturnCode.RETURNCODE_LOGIN_IN_PROGRESS;
                        }
                    default:
                        {
                            // The unexpected code is logged under this method's tag.
                            MyLog.InsertUnexpectedError("M5010 C0001", ReceiveMessage.Message[4]);
                            return ApciDef.ReturnCode.RETURNCODE_ERROR;
                        }
                }
            }
            return ApciReturnCode;
        }

        /* Retry login */
        private ApciDef.ReturnCode RetryLogin(byte uchType,
            byte uchMID,
            byte uchArea,
            byte uchPWH,
            byte uchPWL,
            ApciDef.ComProps pComStruct,
            ApciDef.Fingerprint pInFingerPrintStruct,
            ApciDef.Fingerprint pOutFingerPrintStruct,
            byte[] puchEncryptionData,
            bool isEncrypted)
        {
            // Resends the login that met a security violation, always with bRecursion true, so a
            // second violation returns SECURITY_VIOLATION instead of starting another logout
            // round. It records no state: LoginECU sets _Type and Area only after the outer call
            // succeeds.
            ApciDef.ReturnCode ApciReturnCode;

            if (isEncrypted)
            {
                // The encrypted path skips the plain request and reuses the seed bytes from the
                // first attempt.
                ApciReturnCode = EncryptedLogin(uchType, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, true, puchEncryptionData);
            }
            else
            {
                switch (uchType)
                {
                    case (byte)EEPROMMASTER:
                        {
                            ApciReturnCode = LoginSpecificEEPROMMaster(uchMID, uchPWH, uchPWL, pComStruct, true);
                            break;
                        }
                    case (byte)EEPROMREAD:
                        {
                            // EEPROM read takes only the output fingerprint. Read/write and the
                            // test logins also need the input one.
                            ApciReturnCode = LoginSpecificEEPROMRead(uchMID, uchArea, uchPWH, uchPWL, pComStruct, pOutFingerPrintStruct, true);
                            break;
                        }
                    case (byte)EEPROMREADWRITE:
                        {
                            ApciReturnCode = LoginSpecificEEPROMReadWrite(uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, true);
                            break;
                        }
                    case (byte)RAM:
                        {
                            ApciReturnCode = LoginSpecificRAM(uchMID, uchPWH, uchPWL, pComStruct, true);
                            break;
                        }
                    case (byte)FLASH:
                        {
                            ApciReturnCode = LoginSpecificFLASH(uchMID, uchPWH, uchPWL, pComStruct, true);
                            break;
                        }
                    case (byte)ON_VEHICLE_TEST:
                        {
                            ApciReturnCode = LoginSpecificOnVehicleTest(uchMID, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, true);
                            break;
                        }
                    case (byte)OFF_VEHICLE_TEST:
                        {
                            ApciReturnCode = LoginSpecificOffVehicleTest(uchMID, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, true);
                            break;
                        }
                    case (byte)FLASHREAD:
                        {
                            ApciReturnCode = LoginSpecificFLASHRead(uchMID, uchPWH, uchPWL, pComStruct, true);
                            break;
                        }
                    default:
                        {
                            // A type outside the eight login types is refused without any bus
                            // traffic.
                            return ApciDef.ReturnCode.RETURNCODE_INVALID_LOGIN_TYPE;
                        }
                }
            }
            return ApciReturnCode;
        }

        /* Logout ECU all areas Relogin */
        private ApciDef.ReturnCode LogoutECUAllAreasReLogin(
            byte uchType,
            byte uchMID,
            byte uchArea,
            byte uchPWH,
            byte uchPWL,
            ApciDef.ComProps pComStruct,
            ApciDef.Fingerprint pInFingerPrintStruct,
            ApciDef.Fingerprint pOutFingerPrintStruct,
            byte[] puchEncryptionData,
            bool isEncrypted)
        {
            // Four logout families that together reach every command LogoutECU can send.
            // EEPROMREAD stands for command 0x07, shared by all three EEPROM types. RAM stands for
            // 0x43, shared with FLASH and FLASHREAD. The two test types both send 0x06, with
            // different sending bytes.
            byte[] AreaSequenceTable = new byte[] { (byte)EEPROMREAD, (byte)RAM, (byte)ON_VEHICLE_TEST, (byte)OFF_VEHICLE_TEST };
            ApciDef.ReturnCode ApciReturnCode;
            int i;

            // Indices 0 to 3 walk the table in order, so EEPROM logout is always tried first.
            for (i = 0; i <= 3; i++)
            {
                // Each LogoutECU call also rewrites _Type[uchMID]: NONE on success, zero
                // otherwise. After this loop the recorded type reflects the last logout tried
                // until LoginECU records a new login.
                ApciReturnCode = LogoutECU(uchMID, AreaSequenceTable[i], pComStruct);

                if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                {
                    // After any successful logout the login is retried at once, and the first
                    // success ends the search.
                    ApciReturnCode = RetryLogin(uchType, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, puchEncryptionData, isEncrypted);

                    if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                    {
                        return ApciDef.ReturnCode.RETURNCODE_OK;
                    }
                    else
                    {
                        // A failed retry doesn't end the search. The next family is logged out and
                        // the login is tried again.
                        continue;
                    }
                }
                /*
                 * if mid did not respond to the logout command then we are not
                 * logged in so just skip and move on.
                 */
                switch (ApciReturnCode)
                {
                    // TIMEOUT_ECU, INVALID_PARAMETERS and LOGIN_IN_PROGRESS from a logout are
                    // skipped. Any other code ends the search and is returned as is.
                    case ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU:
                        //logout timed out, the unit is probably not logged in
                        //not neccessarily a fatal error so try other businesslogics in the loop
                        {
                            continue;
                        }
                    case ApciDef.ReturnCode.RETURNCODE_INVALID_PARAMETERS:
                        //Dispite WASP specification some ecus return this to the logout command
                        //so try and logout from other business logics in the loop
                        {
                            continue;
                        }
                    case ApciDef.ReturnCode.RETURNCODE_LOGIN_IN_PROGRESS:
                        //logout failed because of the login in progress
                        //so try and logout from other business logics in the loop
                        {
                            continue;
                        }
                    default:
                        //return potential errors from LogoutECU()
                        {
                            // For example ERROR from an unexpected logout reply, or BAD_MSG when
                            // numberOfRetries is zero, stops the loop at once.
                            return ApciReturnCode;
                        }
                }
            }
            // A last login attempt after all four families. If every logout times out, this is the
            // only retry; at most five logins are attempted in all.
            return RetryLogin(uchType, uchMID, uchArea, uchPWH, uchPWL, pComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, puchEncryptionData, isEncrypted);
        }

        /*
         * Public methods
         */

        // Constructor
        public Login(Torronix.ApciPlus.ApciWrapper.Communication.Port InPort)
        {
            // Initialize variables
            m_pProgress = null;
            // The port is only stored. Dispose leaves it alone, so it remains the caller's to
            // release.
            MyPort = InPort;
            // Every MID starts as unknown (zero). SavedFingerPrintStruct stays null per slot until
            // a fingerprint login succeeds.
            for (int i = 0; i < 256; i++)
            {
                _Type[i] = 0x00;
                Area[i] = 0x00;
            }
            MyLog = new Torronix.ApciPlus.ApciWrapper.Log();
        }

        // Destructor
        public void Dispose()
        {
            // Only the log created in the constructor is released here.
            MyLog.Dispose();
        }

        // Login ECU
        public ApciDef.ReturnCode LoginECU(byte uchInMID,
            byte uchInType,
            byte uchInArea,
            byte uchInPWH,
            byte uchInPWL,
            ApciDef.ComProps pInComStruct,
            ApciDef.Fingerprint pInFingerPrintStruct = null,
            ApciDef.Fingerprint pOutFingerPrintStruct = null)
        {
            // Main entry for a login. It reads the link status, reuses a cached login when
            // possible, logs out any recorded login of another kind, then dispatches by type and
            // records type and area on success. The order matters: the pre-logout happens before
            // the type is validated, so even an unknown type ends the current login.
            ApciDef.ReturnCode ApciReturnCode;
            ApciDef.ComStatus ComStat = new ApciDef.ComStatus();
            // Link status is read once per call and used by both checks below.
            Torronix.ApciPlus.ApciWrapper.Communication.DSRHandler.Instance().GetCommunicationStatusForLogin(ref ComStat);
            int i;

            // With the link down, all recorded types are forgotten and nothing is sent.
            if (ComStat.currentDsrStatus == 0)
            {
                for (i = 0; i < 256; i++) _Type[i] = 0x00;
                return ApciDef.ReturnCode.RETURNCODE_ERROR_NO_COMUNICATION;
            }

            // If the link dropped since the last check, the recorded types are no longer trusted.
            // The login then continues as if every MID were unknown, so no cached answer and no
            // pre-logout follow.
            if (ComStat.dsrHasBeenDown == 1)
            {
                for (i = 0; i < 256; i++) _Type[i] = 0x00;
            }

            /*
             * Same login 
             * if there was a login of the same type and area we can return OK.
             */
            if (_Type[uchInMID] == uchInType || (uchInType == 0x02 && _Type[uchInMID] == 0x03))
            {
                // Reached when the same type is recorded, or when a read (0x02) is asked for while
                // a read/write (0x03) is held. For the two EEPROM types the area must also match.
                // For example, with type 3 and area 5 recorded, a request for type 2 with area 5
                // returns OK from the cache, while area 6 falls through to a logout and a new
                // login.
                if (uchInType == 0x02 || uchInType == 0x03)
                {
                    /*
                     * THis is the case when EEPROM read or EEPROM RW login to donwload Fingerprint
                     */
                    if (Area[uchInMID] == uchInArea)
                    {
                        // Field values are copied, so the caller's object doesn't become linked to
                        // the saved entry.
                        if (pOutFingerPrintStruct != null)
                        {
                            pOutFingerPrintStruct.value = SavedFingerPrintStruct[uchInMID].value;
                            pOutFingerPrintStruct.day = SavedFingerPrintStruct[uchInMID].day;
                            pOutFingerPrintStruct.month = SavedFingerPrintStruct[uchInMID].month;
                            pOutFingerPrintStruct.year = SavedFingerPrintStruct[uchInMID].year;
                        }
                        return (ApciDef.ReturnCode.RETURNCODE_OK);
                    }
                }
                /*
                 * This case is when there is another type of login connected
                 */
                else
                {
                    // For all other types a recorded login of the same type is enough. The area is
                    // not compared.
                    if (pOutFingerPrintStruct != null && SavedFingerPrintStruct[uchInMID] != null)
                    {
                        pOutFingerPrintStruct.value = SavedFingerPrintStruct[uchInMID].value;
                        pOutFingerPrintStruct.day = SavedFingerPrintStruct[uchInMID].day;
                        pOutFingerPrintStruct.month = SavedFingerPrintStruct[uchInMID].month;
                        pOutFingerPrintStruct.year = SavedFingerPrintStruct[uchInMID].year;
                    }
                    return (ApciDef.ReturnCode.RETURNCODE_OK);
                }
            }
            /*
             * THis case also covers the case if we still have the OFF_VEHICLE_TEST log in then it will be logged out
             * even for login types to the lower area.
             */
            if (_Type[uchInMID] != NONE && _Type[uchInMID] != 0x00)
            {
                // The logout uses the recorded type, so its command matches the login actually
                // held. Examples: an off-vehicle login is logged out before a lower-level request,
                // and a read/write login is logged out before a read of a different area.
                ApciReturnCode = LogoutECU(uchInMID, _Type[uchInMID], pInComStruct);
                // If the logout fails, no new login is attempted. LogoutECU has already set the
                // type for this MID to zero (unknown).
                if (ApciReturnCode != ApciDef.ReturnCode.RETURNCODE_OK)
                {
                    return (ApciReturnCode);
                }
            }
            switch (uchInType)
            {
                case (byte)EEPROMMASTER:
                    {
                        ApciReturnCode = LoginSpecificEEPROMMaster(uchInMID, uchInPWH, uchInPWL, pInComStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            // Each success records the type and its fixed area: zero for master
                            // and both test types, the requested area for the EEPROM read types,
                            // 0xFF for RAM and FLASH, 0xFE for FLASHREAD.
                            _Type[uchInMID] = (byte)EEPROMMASTER;
                            Area[uchInMID] = 0x00;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)EEPROMREAD:
                    {
                        // pOutFingerPrintStruct must be non-null for this type, because the read
                        // login writes into it on success.
                        ApciReturnCode = LoginSpecificEEPROMRead(uchInMID, uchInArea, uchInPWH, uchInPWL, pInComStruct, pOutFingerPrintStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)EEPROMREAD;
                            Area[uchInMID] = uchInArea;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)EEPROMREADWRITE:
                    {
                        // pInFingerPrintStruct must be non-null for this type, because its
                        // fingerprint is placed in the request.
                        ApciReturnCode = LoginSpecificEEPROMReadWrite(uchInMID, uchInArea, uchInPWH, uchInPWL, pInComStruct, pInFingerPrintStruct, pOutFingerPrintStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)EEPROMREADWRITE;
                            Area[uchInMID] = uchInArea;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)RAM:
                    {
                        ApciReturnCode = LoginSpecificRAM(uchInMID, uchInPWH, uchInPWL, pInComStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)RAM;
                            Area[uchInMID] = 0xFF;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)FLASHREAD:
                    {
                        ApciReturnCode = LoginSpecificFLASHRead(uchInMID, uchInPWH, uchInPWL, pInComStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)FLASHREAD;
                            Area[uchInMID] = 0xFE;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)FLASH:
                    {
                        ApciReturnCode = LoginSpecificFLASH(uchInMID, uchInPWH, uchInPWL, pInComStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)FLASH;
                            Area[uchInMID] = 0xFF;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)ON_VEHICLE_TEST:
                    {
                        ApciReturnCode = LoginSpecificOnVehicleTest(uchInMID, uchInPWH, uchInPWL, pInComStruct, pInFingerPrintStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)ON_VEHICLE_TEST;
                            Area[uchInMID] = 0x00;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                case (byte)OFF_VEHICLE_TEST:
                    {
                        ApciReturnCode = LoginSpecificOffVehicleTest(uchInMID, uchInPWH, uchInPWL, pInComStruct, pInFingerPrintStruct, false);
                        if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
                        {
                            _Type[uchInMID] = (byte)OFF_VEHICLE_TEST;
                            Area[uchInMID] = 0x00;
                            return ApciDef.ReturnCode.RETURNCODE_OK;
                        }
                        break;
                    }
                default:
                    {
                        // Returned after any pre-logout has already run, so the previous login is
                        // gone even though nothing new was attempted.
                        return ApciDef.ReturnCode.RETURNCODE_INVALID_LOGIN_TYPE;
                    }
            }

            // Loss of communication during the login clears every MID's recorded type.
            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_ERROR_NO_COMUNICATION)
            {
                for (i = 0; i < 256; i++) _Type[i] = 0x00;
            }
            else if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_TIMEOUT_ECU)
            {
                // A timeout marks only this MID as unknown.
                _Type[uchInMID] = 0x00;
            }
            // For other failures the recorded type stays as it was left: NONE after a pre-logout,
            // or the earlier value when none was needed.
            return ApciReturnCode;
        }
        /* Logoff ECU */
        public ApciDef.ReturnCode LogoutECU(byte uchInMID,
            byte uchInType,
            ApciDef.ComProps pInComStruct)
        {
            // Chooses the sending byte and command for a login type, and leaves the exchange to
            // LogoutSpecific. Area and the saved fingerprint are left untouched.
            ApciDef.ReturnCode ApciReturnCode;

            switch (uchInType)
            {
                // All three EEPROM types share one logout command, which is why
                // LogoutECUAllAreasReLogin needs only one of them in its table.
                case (byte)EEPROMMASTER:
                case (byte)EEPROMREAD:
                case (byte)EEPROMREADWRITE:
                    {
                        ApciReturnCode = LogoutSpecific(uchInMID, 0xAC, 0x07, pInComStruct);
                        break;
                    }
                // RAM, FLASH and FLASHREAD share command 0x43.
                case (byte)RAM:
                case (byte)FLASH:
                case (byte)FLASHREAD:
                    {
                        ApciReturnCode = LogoutSpecific(uchInMID, 0xAC, 0x43, pInComStruct);
                        break;
                    }
                // Both test types send 0x06. The off-vehicle logout differs only in using 0x6F as
                // the sending byte, matching its login request.
                case (byte)ON_VEHICLE_TEST:
                    {
                        ApciReturnCode = LogoutSpecific(uchInMID, 0xAC, 0x06, pInComStruct);
                        break;
                    }
                case (byte)OFF_VEHICLE_TEST:
                    {
                        ApciReturnCode = LogoutSpecific(uchInMID, 0x6F, 0x06, pInComStruct);
                        break;
                    }
                default:
                    {
                        // An unknown type returns before any exchange and leaves _Type unchanged.
                        return ApciDef.ReturnCode.RETURNCODE_INVALID_LOGIN_TYPE;
                    }
            }
            // Any failure, timeouts included, marks the MID as unknown rather than keeping the old
            // type. The next LoginECU will then neither trust a cached login nor send a logout for
            // it.
            if (ApciReturnCode == ApciDef.ReturnCode.RETURNCODE_OK)
            {
                _Type[uchInMID] = NONE;
            }
            else
            {
                _Type[uchInMID] = 0x00;
            }
            return ApciReturnCode;
        }

        public ApciDef.ReturnCode ExternalLogoutECU(byte uchMID, ApciDef.ComProps pComStruct)
        {
            // Logs out a MID on request from outside, using the recorded type to choose the
            // command. It sends nothing when the state is already known to be logged out, or is
            // unknown.
            ApciDef.ComStatus ComStat = new ApciDef.ComStatus();
            Torronix.ApciPlus.ApciWrapper.Communication.DSRHandler.Instance().GetCommunicationStatusForLogin(ref ComStat);
            int i;

            // With the link down, every MID is reset to unknown and no logout is sent.
            if (0 == ComStat.currentDsrStatus)
            {
                //reset all of the mids
                for (i = 0; i < 256; i++) _Type[i] = 0x00;

                return ApciDef.ReturnCode.RETURNCODE_ERROR_NO_COMUNICATION;
            }

            // After a link drop every MID is reset, and the value of NONE converted to a
            // ReturnCode is returned, the same value the unknown-type branch below returns.
            if (1 == ComStat.dsrHasBeenDown)
            {
                //reset all of the mids
                for (i = 0; i<256; i++)
                    _Type[i] = 0x00;

                return (ApciDef.ReturnCode)NONE;
            }

            // A confirmed logout needs no second one, so OK is returned without bus traffic.
            if (NONE == _Type[uchMID])
            {
                return ApciDef.ReturnCode.RETURNCODE_OK;
            }

            if (DONTKNOW == _Type[uchMID])
            {
                //Login type of the mid is not known.
                //Don't return an error because we are probably still logged out.
                return (ApciDef.ReturnCode)NONE;
            }

            //If the mid has logged in
            ApciDef.ReturnCode ApciReturnCode;
            // LogoutECU sets the type to NONE on success and to zero on any failure, so the stored
            // state is reset whatever the outcome.
            ApciReturnCode = LogoutECU(uchMID, _Type[uchMID], pComStruct);

            //Failed to logout because the stored login type is not valid
            if (ApciDef.ReturnCode.RETURNCODE_INVALID_LOGIN_TYPE == ApciReturnCode)
            {
                // Reached only when _Type holds a value other than the eight login types, NONE or
                // zero.
                MyLog.InsertUnexpectedError("M5003 C0001");
                return ApciDef.ReturnCode.RETURNCODE_ERROR;
            }

            //Our behaviour is to reset the log in type no matter what so that next time we login we can safely say we are logged out.
            //If the logout failed because of a timeout we need to login again to re-establish our log on state.
            //Let the calling function handle the repercussions of this.

            return ApciReturnCode;
        }

        /// <summary>
        /// Installs the progress sink used by every retry loop. Passing null turns progress
        /// reporting off.
        /// </summary>
        public void SetProgress(Torronix.ApciPlus.ApciWrapper.Swdl.WriteBlockProgress pProgress)
        {
            m_pProgress = pProgress;
        }

        public void ClearLoginState(byte uchMID)
        {
            // After this, LoginECU neither returns a cached login for the MID nor logs it out
            // first. The saved fingerprint slot is kept.
            _Type[uchMID] = 0x00;
            Area[uchMID] = 0x00;
        }
    }
}
