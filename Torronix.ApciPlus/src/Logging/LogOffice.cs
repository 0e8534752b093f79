/*
 * Creates the application log and the module log once, in a static constructor, and exposes them.
 * Filter formats bytes for logging and can shorten data-transfer payloads. With truncation on, a
 * raw DoIP frame whose byte 12 is 0x36 is cut to its first 14 bytes. Any other frame that starts
 * with 0x36 is cut to two bytes. All other data is formatted in full. DisableDataTransferLogging
 * forwards to ApplicationLog.TruncateTransferDataRequests.
 */
using System;
using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Logging
{
    public static class LogOffice
    {
        static LogOffice()
        {
            #region Create all logs

            ApplicationLog = new ApplicationLog();
            ModuleLog = new ModuleLog();

            #endregion

            // This must come after ApplicationLog is created, because the setter writes through to
            // it. Truncation is therefore on by default.
            DisableDataTransferLogging = true;
        }

        /// <summary>
        /// Stops the application log and resets the module log. The objects themselves are kept,
        /// not recreated.
        /// </summary>
        internal static void Reset()
        {
            ApplicationLog.Stop(); //Make sure all status is reset for Application Log
            ModuleLog.Reset(); //Reset Module Log
        }

        #region Log objects
        public static ApplicationLog ApplicationLog { get; private set; }

        public static ModuleLog ModuleLog { get; private set; }
        #endregion

        internal static string Filter(byte[] data, bool isHexData, bool isRawDoip)
        {
            return Filter(DisableDataTransferLogging, data, isHexData, isRawDoip);
        }

        internal static string Filter(bool disableDataTransferLogging, byte[] data, bool isHexData, bool isRawDoip)
        {
            if (isRawDoip)
            {
                // Length > 13 guarantees that index 13 exists, so Take(14) gets the whole header.
                // E.g. a 20-byte frame with data[12] = 0x36 formats bytes 0–13 only. A raw DoIP
                // frame that does not match skips the else-if and is formatted in full.
                if (disableDataTransferLogging && data.Length > 13 && data[12] == 0x36)
                {
                    byte[] fullHeader = data.Take(14).ToArray();
                    return FormatDataArray(fullHeader, isHexData);
                }
            }
            else if (disableDataTransferLogging &&
                     data.Length > 1 &&
                     data[0] == 0x36)
            {
                // E.g. {0x36, 0x01, 0xAA, 0xBB} is logged as {0x36, 0x01}. A single-byte array
                // fails Length > 1 and is formatted in full.
                return FormatDataArray(new[] { data[0], data[1] }, isHexData);
            }
            return ByteArrayStringFormatter.ByteArrayToFormattedString(data, isHexData, false);
        }

        private static string FormatDataArray(byte[] data, bool isHexData)
        {
            // Shortened arrays are the only ones formatted with true as the third argument; full
            // data passes false.
            return ByteArrayStringFormatter.ByteArrayToFormattedString(data, isHexData, true);
        }

        [Obsolete("Use LogOffice.ApplicationLog.TruncateTransferDataRequests")]
        public static bool DisableDataTransferLogging
        {
            get
            {
                return ApplicationLog.TruncateTransferDataRequests;
            }
            set
            {
                ApplicationLog.TruncateTransferDataRequests = value;
            }
        }
    }
}
