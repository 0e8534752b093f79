/*
 * Writes time-stamped log lines and raw protocol messages to one shared log file, chosen by bits
 * in a log mode, and forwards errors and messages to callbacks the host registers. All state is
 * static, so every Log instance shares one file, one mode and one set of counters, and the
 * constructor and Dispose keep a load count so that only the first instance initializes and only
 * the last one closes the file. Each public write goes through a private worker that takes the
 * lock on csLog, calls any callback first and then checks its mode bit. The file is opened lazily
 * by OpenLogFile on the first line that needs it, with a start banner, and CloseLogFile writes an
 * end banner and releases it. SetLogMode changes the mask, and setting it to zero resets the
 * counters and closes the file.
 */
using System;
using System.IO;
using Win32;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// Contains log methods
    /// </summary>
    internal class Log : IDisposable
    {
        /// <summary>
        /// Bit flags combined in ulLogMode; for example a mode of 0x0028 turns on both internal
        /// error lines and trace lines and leaves everything else off.
        /// </summary>
        public const int APCI_LOG_UNEXPECTED_ERROR_SAVE  = 0x0001;
        public const int APCI_LOG_UNEXPECTED_ERROR_WRITE = 0x0002;
        public const int APCI_LOG_UNEXPECTED_ERROR_MSGBOX = 0x0004;
        public const int APCI_LOG_INTERNAL_ERROR_WRITE   = 0x0008;
        public const int APCI_LOG_INTERNAL_ERROR_MSGBOX  = 0x0010;
        public const int APCI_LOG_TRACE_WRITE            = 0x0020;
        /// <summary>
        /// The message bits work together: MSG_WRITE decides whether WriteMessage writes to the
        /// file at all, and MSG_EXPAND only picks between the expanded and bracketed byte layouts.
        /// </summary>
        public const int APCI_LOG_MSG_WRITE              = 0x0040;
        public const int APCI_LOG_MSG_EXPAND             = 0x0080;
        /// <summary>
        /// Set only by the first constructor; when true, SetLogMode filters every requested mode
        /// through ulForceModeAnd and ulForceModeOr.
        /// </summary>
        private static bool bForceLog;
        private static bool bLogOpen;
        /// <summary>
        /// One writer shared by all instances; it is valid only while bLogOpen is true.
        /// </summary>
        private static StreamWriter Myostream = null;
        /// <summary>
        /// Lock object for every read and write of the shared static state; the first constructor
        /// creates it and the last Dispose clears it.
        /// </summary>
        private static CRITICAL_SECTION csLog;
        /// <summary>
        /// Current bit mask of the APCI_LOG_ flags; zero means nothing is written to the file.
        /// </summary>
        private static uint ulLogMode;
        private static string LastUnexpectedError;
        private static string szFile;
        /// <summary>
        /// Number of live instances; the constructor initializes only at zero and Dispose closes
        /// only at one.
        /// </summary>
        private static uint LoadCount;
        /// <summary>
        /// Sequence numbers printed at the start of each line, starting at 1; ulTraceCount is
        /// shared by trace lines and message lines.
        /// </summary>
        private static uint ulUECount;
        private static uint ulIECount;
        private static uint ulTraceCount;
        private static bool bUnexpectedErrorSaved;
        /// <summary>
        /// Masks applied when bForceLog is set: the And mask removes bits and the Or mask adds them
        /// back after the caller's mode is taken.
        /// </summary>
        private static uint ulForceModeOr;
        private static uint ulForceModeAnd;
        private static ApciDef.LogMsgCallbackDelegate pfMsgCallback;
        private static ApciDef.LogUnexpectedErrorCallbackDelegate pfUnexpectedErrorCallback;
        private static ApciDef.LogInternalErrorCallbackDelegate pfInternalErrorCallback;

        /// <summary>
        /// Copies DateTime.Now into the SYSTEMTIME fields one by one; DayOfWeek is cast from the
        /// enum, so Sunday becomes 0.
        /// </summary>
        private static void GetLocalTime(ref SYSTEMTIME systemtime)
        {
            DateTime dateTime = DateTime.Now;

            systemtime.wYear = (ushort)dateTime.Year;
            systemtime.wMonth = (ushort)dateTime.Month;
            systemtime.wDayOfWeek = (ushort)dateTime.DayOfWeek;
            systemtime.wDay = (ushort)dateTime.Day;
            systemtime.wHour = (ushort)dateTime.Hour;
            systemtime.wMinute = (ushort)dateTime.Minute;
            systemtime.wSecond = (ushort)dateTime.Second;
            systemtime.wMilliseconds = (ushort)dateTime.Millisecond;
        }

        /// <summary>
        /// Runs wholly under the lock so that the counter, the file and the callback stay
        /// consistent when threads interleave.
        /// </summary>
        private void IntInsertUnexpectedError(string pszText)
        {
            string OutputStr;
            SYSTEMTIME current_time = new SYSTEMTIME();

            lock (csLog)
            {
                // The callback is called before the mode is checked, so the host gets every
                // unexpected error even when file logging is off.
                WriteUnexpectedErrorToCallback(pszText);

                if (Convert.ToBoolean(ulLogMode & APCI_LOG_UNEXPECTED_ERROR_SAVE))
                {
                    LastUnexpectedError = pszText;
                    bUnexpectedErrorSaved = true;
                }
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_UNEXPECTED_ERROR_WRITE))
                {
                    // Opens the file only on first use; the lock is re-entrant, so taking it again
                    // inside OpenLogFile on the same thread does not block.
                    OpenLogFile();
                    GetLocalTime(ref current_time);
                    OutputStr = string.Format("{0} {1}:{2}:{3} UE {4}\n", 
                        ulUECount.ToString(),
                        current_time.wHour.ToString("D2"),
                        current_time.wMinute.ToString("D2"), 
                        current_time.wSecond.ToString("D2"), 
                        pszText);
                    Myostream.Write(OutputStr);
                }
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_UNEXPECTED_ERROR_MSGBOX))
                {
                    OutputStr = string.Format("UE {0}\n", pszText);
                }

                // Increments even when nothing was written, so the numbers in the file count every
                // unexpected error reported.
                ulUECount++;
            }
        }

        /// <summary>
        /// Mirrors IntInsertUnexpectedError with the IE tag, the internal error callback and
        /// ulIECount.
        /// </summary>
        private void IntInsertInternalError(string pszText)
        {
            string OutputStr;
            SYSTEMTIME current_time = new SYSTEMTIME();

            lock (csLog)
            {
                WriteInternalErrorToCallback(pszText);

                if (Convert.ToBoolean(ulLogMode & APCI_LOG_INTERNAL_ERROR_WRITE))
                {
                    OpenLogFile();
                    GetLocalTime(ref current_time);
                    OutputStr = string.Format("{0} {1}:{2}:{3} IE {4}\n", 
                        ulIECount.ToString(),
                        current_time.wHour.ToString("D2"),
                        current_time.wMinute.ToString("D2"), 
                        current_time.wSecond.ToString("D2"), 
                        pszText);
                    Myostream.Write(OutputStr);
                }
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_INTERNAL_ERROR_MSGBOX))
                {
                    OutputStr = string.Format("IE {0}\n", pszText);
                }

                // Like the UE counter, this advances on every call whatever the mode.
                ulIECount++;
            }
        }

        /// <summary>
        /// Traces have no callback, and unlike the error counters ulTraceCount advances only when a
        /// line is actually written.
        /// </summary>
        private void IntWriteTrace(string pszText)
        {
            string OutputStr;
            SYSTEMTIME current_time = new SYSTEMTIME();

            lock (csLog)
            {
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_TRACE_WRITE))
                {
                    OpenLogFile();
                    GetLocalTime(ref current_time);
                    OutputStr = string.Format("{0} {1}:{2}:{3} TR {4}\n", 
                        ulTraceCount.ToString(),
                        current_time.wHour.ToString("D2"),
                        current_time.wMinute.ToString("D2"), 
                        current_time.wSecond.ToString("D2"), 
                        pszText);
                    Myostream.Write(OutputStr);
                    ulTraceCount++;
                }
            }
        }

        /// <summary>
        /// The checksum flag is passed to the callback as a byte, so true arrives as 1 and false as
        /// 0.
        /// </summary>
        private void WriteMessageToCallback(byte[] puchMessage, byte uchMessageLength, uint ulStartTime, bool uchCSOK)
        {
            if (pfMsgCallback != null)
            {
                pfMsgCallback(puchMessage, uchMessageLength, ulStartTime, Convert.ToByte(uchCSOK));
            }
        }

        /// <summary>
        /// Does nothing when no callback is registered; the lock is already held by the caller.
        /// </summary>
        private void WriteUnexpectedErrorToCallback(string errorMsg)
        {
            if (pfUnexpectedErrorCallback != null)
            {
                pfUnexpectedErrorCallback(errorMsg);
            }
        }

        private void WriteInternalErrorToCallback(string errorMsg)
        {
            if (pfInternalErrorCallback != null)
            {
                pfInternalErrorCallback(errorMsg);
            }
        }

        /// <summary>
        /// Returns the default it is given and reads no file, so the constructor always receives
        /// "No" here.
        /// </summary>
        private void GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, out string lpReturnedString, uint nsize, string lpFileName)
        {
            lpReturnedString = lpDefault;
        }
        /// <summary>
        /// Returns nDefault unchanged, so the force masks are always 0 for Or and -1 for And.
        /// </summary>
        private int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName)
        {
            return nDefault;
        }

        /// <summary>
        /// Only the first instance initializes the shared state; later instances just increase
        /// LoadCount and reuse the file, mode and counters.
        /// </summary>
        public Log()
        {
            string szInFile;
            uint puReturnedStrSize = 300;
            char[] puchKeyName = new char[10];
            char[] puchKeyForceModeOr = new char[10];
            char[] puchKeyForceModeAnd = new char[10];
            char[] puchAppName = new char[10];
            char[] pszIniName = new char[10];
            char chEos = Convert.ToChar(0);

            if (LoadCount == 0)
            {
                // First time, initialize.
                
                csLog = new CRITICAL_SECTION();
                // Logging starts off; it is enabled by SetLogMode or by the force Or mask below.
                ulLogMode = 0; 
                puchKeyName[0] = 'X';
                puchKeyName[1] = 'A';
                puchKeyName[2] = '1';
                puchKeyName[3] = '4';
                puchKeyName[4] = '5';
                puchKeyName[5] = chEos;
                puchKeyForceModeOr[0] = 'X';
                puchKeyForceModeOr[1] = 'A';
                puchKeyForceModeOr[2] = '1';
                puchKeyForceModeOr[3] = '4';
                puchKeyForceModeOr[4] = '5';
                puchKeyForceModeOr[5] = 'O';
                puchKeyForceModeOr[6] = chEos;
                puchKeyForceModeAnd[0] = 'X';
                puchKeyForceModeAnd[1] = 'A';
                puchKeyForceModeAnd[2] = '1';
                puchKeyForceModeAnd[3] = '4';
                puchKeyForceModeAnd[4] = '5';
                puchKeyForceModeAnd[5] = 'A';
                puchKeyForceModeAnd[6] = chEos;
                pszIniName[0] = 'v';
                pszIniName[1] = 's';
                pszIniName[2] = 'p';
                pszIniName[3] = '.';
                pszIniName[4] = 'i';
                pszIniName[5] = 'n';
                pszIniName[6] = 'i';
                pszIniName[7] = chEos;
                puchAppName[0] = 'A';
                puchAppName[1] = 'P';
                puchAppName[2] = 'C';
                puchAppName[3] = 'I';
                puchAppName[4] = chEos;

                // The And default of -1 becomes 0xFFFFFFFF after the cast, so by default the And
                // mask keeps every bit the caller asks for.
                GetPrivateProfileString(puchAppName.ToString(), puchKeyName.ToString(), "No", out szInFile, puReturnedStrSize, pszIniName.ToString());
                ulForceModeOr = (uint)GetPrivateProfileInt(puchAppName.ToString(), puchKeyForceModeOr.ToString(), 0, pszIniName.ToString());
                ulForceModeAnd = (uint)GetPrivateProfileInt(puchAppName.ToString(), puchKeyForceModeAnd.ToString(), -1, pszIniName.ToString());
                
                // A value other than "No" turns on forced logging, uses the returned text as the
                // file path and adds the Or bits at once; with the stub above, the else branch is
                // taken.
                if (szInFile != "No")
                {
                    ulLogMode |= ulForceModeOr;
                    szFile = szInFile;
                    bForceLog = true;
                }
                else
                {
                    bForceLog = false;
                }

                bUnexpectedErrorSaved = false;
                // Counters start at 1, so the first line of each kind is numbered 1.
                ulUECount = 1;
                ulIECount = 1;
                ulTraceCount = 1;
                bLogOpen = false;
            }
            // Counts every construction, including the first, so Dispose must be called once per
            // instance to keep the count balanced.
            LoadCount++;
        }

        /// <summary>
        /// The END method is very important to be clled, it empties memory, and close files.
        /// </summary>
        public void Dispose()
        {
            // Only the last instance closes the file and drops the lock object, because the
            // statics are shared by all instances.
            if (LoadCount == 1)
            {
                //other instances of the dll are not present, terminate:
                CloseLogFile();
                csLog = null;
            }
            LoadCount--;
        }

        /// <summary>
        /// Succeeds only when saving is enabled in the mode and a saved error is pending; it then
        /// clears the pending flag so each saved error is handed out once.
        /// </summary>
        public ApciDef.ReturnCode GetUnexpectedError(out string pszText)
        {
            lock (csLog)
            {
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_UNEXPECTED_ERROR_SAVE) && bUnexpectedErrorSaved)
                {
                    pszText = LastUnexpectedError;
                    LastUnexpectedError = "XXXXXXX";
                    bUnexpectedErrorSaved = false;
                    return ApciDef.ReturnCode.RC_GOOD;
                }
                else
                {
                    pszText = "XXXXXXXX";
                    return ApciDef.ReturnCode.RC_OTHERERROR;
                }
            }
        }

        /// <summary>
        /// The file name is taken only while logging is off and not forced, so the path cannot
        /// change while a file may be open.
        /// </summary>
        public void SetLogMode(uint ulMode, string pszInFile)
        {
            lock (csLog)
            {
                if (ulLogMode == 0 && !bForceLog && !string.IsNullOrEmpty(pszInFile))
                {
                    szFile = pszInFile;
                }

                // The caller's mode replaces the old one completely rather than being combined
                // with it.
                ulLogMode = ulMode;

                if (bForceLog)
                {
                    // The And mask is applied before the Or mask, so forced bits always survive;
                    // for example a requested 0x0062 with And 0x00FF and Or 0x0001 gives 0x0063.
                    ulLogMode &= ulForceModeAnd;
                    ulLogMode |= ulForceModeOr;
                }

                // Turning logging fully off resets the line numbers to 1 and closes the file, so
                // the next write starts a new session with a fresh start banner.
                if (ulLogMode == 0)
                {
                    bUnexpectedErrorSaved = false;
                    ulUECount = 1;
                    ulIECount = 1;
                    ulTraceCount = 1;
                    CloseLogFile();
                }
            }
        }

        /// <summary>
        /// All three callbacks are replaced together under the lock; passing null for one disables
        /// only that callback.
        /// </summary>
        public void SetCallbacks(ApciDef.LogMsgCallbackDelegate logMessage, ApciDef.LogUnexpectedErrorCallbackDelegate logUnexpectedError, ApciDef.LogInternalErrorCallbackDelegate logInternalError)
        {
            lock (csLog)
            {
                pfMsgCallback = logMessage;
                pfUnexpectedErrorCallback = logUnexpectedError;
                pfInternalErrorCallback = logInternalError;
            }
        }

        /// <summary>
        /// Writes one protocol message as a TM line numbered with ulTraceCount, so traces and
        /// messages share one numbering sequence.
        /// </summary>
        public void WriteMessage(byte[] puchMessage, byte uchMessageLength, uint ulStartTime, bool uchCSOK)
        {
            string OutputStr, ByteStr;
            SYSTEMTIME current_time = new SYSTEMTIME();

            lock (csLog)
            {
                // Send the message to the message callback, if registered
                WriteMessageToCallback(puchMessage, uchMessageLength, ulStartTime, uchCSOK);

                // log to file (if specified)
                if (Convert.ToBoolean(ulLogMode & APCI_LOG_MSG_WRITE))
                {
                    OpenLogFile();
                    GetLocalTime(ref current_time);
                    // The marker after the start time records the checksum flag: " - " when
                    // uchCSOK is true and " + " when it is false.
                    if (uchCSOK)
                    {
                        OutputStr = string.Format("{0} {1}:{2}:{3} TM {4} - ",
                            ulTraceCount.ToString(" 0"),
                            current_time.wHour.ToString("D2"),
                            current_time.wMinute.ToString("D2"),
                            current_time.wSecond.ToString("D2"),
                            ulStartTime.ToString(" 0"));
                    }
                    else
                    {
                        OutputStr = string.Format("{0} {1}:{2}:{3} TM {4} + ",   
                            ulTraceCount.ToString(" 0"),
                            current_time.wHour.ToString("D2"),
                            current_time.wMinute.ToString("D2"),
                            current_time.wSecond.ToString("D2"),
                            ulStartTime.ToString(" 0"));
                    }
                    // uiLength remembers where the header ends, so the byte text can be placed and
                    // measured after it.
                    uint uiLength = (uint)OutputStr.Length;
                    // The expanded layout writes each byte as a three-digit decimal followed by a
                    // space, which is four characters per byte.
                    if (Convert.ToBoolean(ulLogMode & APCI_LOG_MSG_EXPAND))
                    {
                        // Expanded format, I.E. every byte by itself with space-delimiter
                        for (int i = 0; i < uchMessageLength; i++)
                        {
                            ByteStr = string.Format("{0} ", ((uint)puchMessage[i]).ToString("D3"));
                            OutputStr += ByteStr;
                        }
                        OutputStr += "\n";
                        // The length argument adds the header, four characters per byte and the
                        // newline; for example a 30-character header and 5 bytes give 30 + 20 + 1
                        // = 51.
                        Myostream.Write(OutputStr, uiLength + uchMessageLength * 4u + 1u);
                    }
                    else
                    {
                        // The bracketed layout appends "<", inserts the formatted bytes just after
                        // it, and then places ">" and the newline at offsets counted from the
                        // length of the formatted byte text.
                        OutputStr += "<";
                        // Only the first uchMessageLength bytes of puchMessage are formatted here.
                        Utilities.FormattedArray<byte> formattedArray = new Utilities.FormattedArray<byte>(puchMessage, uchMessageLength);
                        string formattedText = formattedArray.ToString();
                        OutputStr = OutputStr.Insert((int)uiLength + 1, formattedText);
                        OutputStr = OutputStr.Insert((int)uiLength + 1 + formattedText.Length, ">");
                        OutputStr = OutputStr.Insert((int)uiLength + 1 + formattedText.Length + 1, "\n");
                        Myostream.Write(OutputStr, uiLength + uchMessageLength + 1u + 2u);
                    }
                    // Increments only when the line was written, just as in IntWriteTrace.
                    ulTraceCount++;
                }
            }
        }

        /// <summary>
        /// The overloads that take numbers join the text and each value with colons before passing
        /// the result to the shared worker.
        /// </summary>
        public void InsertUnexpectedError(string pszText)
        {
            this.IntInsertUnexpectedError(pszText);
        }

        public void InsertUnexpectedError(string pszText, uint ulValue1)
        {
            this.IntInsertUnexpectedError(string.Format("{0}:{1}", pszText, ulValue1.ToString()));
        }

        public void InsertUnexpectedError(string pszText, uint ulValue1, uint ulValue2)
        {
            this.IntInsertUnexpectedError(string.Format("{0}:{1}:{2}", pszText, ulValue1.ToString(), ulValue2.ToString()));
        }

        public void InsertUnexpectedError(string pszText, uint ulValue1, uint ulValue2, uint ulValue3)
        {
            this.IntInsertUnexpectedError(string.Format("{0}:{1}:{2}:{3}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString()));
        }

        public void InsertUnexpectedError(string pszText, uint ulValue1, uint ulValue2, uint ulValue3, uint ulValue4)
        {
            this.IntInsertUnexpectedError(string.Format("{0}:{1}:{2}:{3}:{4}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString(), ulValue4.ToString()));
        }

        public void InsertInternalError(string pszText)
        {
            this.IntInsertInternalError(pszText);
        }

        public void InsertInternalError(string pszText, uint ulValue1)
        {
            this.IntInsertInternalError(string.Format("{0}:{1}", pszText, ulValue1.ToString()));
        }

        public void InsertInternalError(string pszText, uint ulValue1, uint ulValue2)
        {
            this.IntInsertInternalError(string.Format("{0}:{1}:{2}", pszText, ulValue1.ToString(), ulValue2.ToString()));
        }

        public void InsertInternalError(string pszText, uint ulValue1, uint ulValue2, uint ulValue3)
        {
            this.IntInsertInternalError(string.Format("{0}:{1}:{2}:{3}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString()));
        }

        public void InsertInternalError(string pszText, uint ulValue1, uint ulValue2, uint ulValue3, uint ulValue4)
        {
            this.IntInsertInternalError(string.Format("{0}:{1}:{2}:{3}:{4}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString(), ulValue4.ToString()));
        }

        public void WriteTrace(string pszText)
        {
            this.IntWriteTrace(pszText);
        }

        public void WriteTrace(string pszText, uint ulValue1)
        {
            this.IntWriteTrace(string.Format("{0}:{1}", pszText, ulValue1.ToString()));
        }

        public void WriteTrace(string pszText, uint ulValue1, uint ulValue2)
        {
            this.IntWriteTrace(string.Format("{0}:{1}:{2}", pszText, ulValue1.ToString(), ulValue2.ToString()));
        }

        public void WriteTrace(string pszText, uint ulValue1, uint ulValue2, uint ulValue3)
        {
            this.IntWriteTrace(string.Format("{0}:{1}:{2}:{3}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString()));
        }

        public void WriteTrace(string pszText, uint ulValue1, uint ulValue2, uint ulValue3, uint ulValue4)
        {
            this.IntWriteTrace(string.Format("{0}:{1}:{2}:{3}:{4}", pszText, ulValue1.ToString(), ulValue2.ToString(), ulValue3.ToString(), ulValue4.ToString()));
        }

        /// <summary>
        /// Called from within the locked writers; it does nothing when the file is already open, so
        /// calling it before every write is cheap.
        /// </summary>
        private void OpenLogFile()
        {
            string OutputStr;
            SYSTEMTIME current_time = new SYSTEMTIME();

            lock (csLog)
            {
                // Opens or creates szFile, so a path must have been set by SetLogMode or by the
                // constructor before any logging bit is turned on.
                if (!bLogOpen)
                {
                    // open Logfile:
                    Myostream = new StreamWriter(szFile, true);
                    GetLocalTime(ref current_time);
                    OutputStr = 
                        string.Format("----- Start {0}-{1}-{2} {3}:{4}:{5} APCI.DLL version {6} ------\n", 
                        current_time.wYear.ToString("D2"),
                        current_time.wMonth.ToString("D2"),
                        current_time.wDay.ToString("D2"),
                        current_time.wHour.ToString("D2"),
                        current_time.wMinute.ToString("D2"),
                        current_time.wSecond.ToString("D2"),
                        "0.39.25.4");
                    Myostream.Write(OutputStr, OutputStr.Length);
                    // Set only after the start banner has been written, so a failure to open
                    // leaves bLogOpen false and the next write tries again.
                    bLogOpen = true;
                }
            }
        }

        /// <summary>
        /// Safe to call repeatedly: it acts only while bLogOpen is true, and it is reached from
        /// both Dispose and SetLogMode.
        /// </summary>
        private void CloseLogFile()
        {
            string OutputStr;
            SYSTEMTIME current_time = new SYSTEMTIME();
            lock (csLog)
            {

                if (bLogOpen)
                {
                    GetLocalTime(ref current_time);
                    OutputStr = string.Format("----- End   {0}-{1}-{2} {3}:{4}:{5} -------------------------------\n", 
                        current_time.wYear.ToString("D2"),
                        current_time.wMonth.ToString("D2"),
                        current_time.wDay.ToString("D2"),
                        current_time.wHour.ToString("D2"),
                        current_time.wMinute.ToString("D2"),
                        current_time.wSecond.ToString("D2"));
                    Myostream.Write(OutputStr, OutputStr.Length);
                    // Flushes before closing so the end banner and any buffered lines reach the
                    // file.
                    Myostream.Flush();
                    Myostream.Close();
                    Myostream.Dispose();
                    // Clearing the flag lets a later write reopen the file through OpenLogFile
                    // with a new start banner.
                    bLogOpen = false;
                }
            }
        }
    }
}
