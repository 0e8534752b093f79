/*
 * Parses a text package of bracketed section headers, KEY = VALUE settings and Intel HEX records,
 * then programs a control unit from a background task. Parse walks the bytes row by row and fills
 * the shared MyWriteBlockStruct with settings. It feeds hex records to a Downloader, to Software
 * objects (one MSW and any number of CSWs keyed by id) and to a Dataset, then checks CSW order and
 * overlap, settles the station baud rate and starts WriteblockThreadExFinally with Task.Run. The
 * background sequence logs in, changes the bus speed, writes the loader, erases and writes the
 * software images, then writes dataset areas under their own logins, reporting each step to the
 * shared WriteBlockProgress. Callers poll GetProgressEx, which returns the tracker's error if
 * there is one and otherwise WriteblockThreadRet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    /// <summary>
    /// One instance drives one programming job. Parse loads the package and starts the background
    /// run; afterwards the getters can be polled from another thread while the run updates
    /// m_progress and WriteblockThreadRet. Section objects stay on the instance, so a second Parse
    /// of a package holding a loader or MSW section stops with ERROR_WriteBlock_Multiple_DLs or
    /// ERROR_WriteBlock_Multiple_SWs.
    /// </summary>
    internal class WriteBlock
    {
        /// <summary>
        /// Tracks which bracketed section the parser is inside; hex records and KEY = VALUE rows
        /// are routed by it. An unrecognised header sets None, so the rows under it are ignored
        /// until the next known header.
        /// </summary>
        private enum SectionType
        {
            None = -1,
            Ecu = 0,
            FlashSettings = 1,
            Eeprom = 2,
            Areas = 3,
            Downloader = 4,
            Msw = 5,
            DstContent1 = 6,
            DstContent2 = 7,
            Baudrates = 8,
            Csw = 9
        }

        /// <summary>
        /// Minimum size of the per-row buffer in Parse; a longer row gets a buffer of its own
        /// length. The unused tail bytes stay zero and are dropped as separators when the row is
        /// split.
        /// </summary>
        private const int MaxIntelHexRow = 524;
        /// <summary>
        /// Subtracted from both limits of a compressed image before the overlap and order checks,
        /// so compressed and plain images are compared in one address range. For example, a
        /// compressed image starting at 0x90000 is checked as starting at 0x10000.
        /// </summary>
        private const uint COMPRESSION_OFFSET = 0x80000;
        /// <summary>
        /// A row whose first token equals this tag, ignoring case, marks the current MSW or CSW as
        /// compressed; in any other section it has no effect.
        /// </summary>
        private const string COMPRESSED_TAG = ";HEXCOMP";
        /// <summary>
        /// Maximum number of rates kept per baud rate list (MSW, DSW, DST); Parse caps each list to
        /// this count and MaxValidBaudrate scans exactly this many entries.
        /// </summary>
        private const int BaudrateTableSize = 6;
        /// <summary>
        /// Status values compared against byte 5 of an AID_OK reply. SendDownloadComplete accepts
        /// only ECU_STATUS_OK; WriteSoftware and PartialErase map the other two to specific errors
        /// and anything else to ERROR_WriteBlock_ECU_Internal_Error.
        /// </summary>
        private const byte ECU_STATUS_OK = 1;
        private const byte ECU_STATUS_OUT_OF_RANGE = 2;
        private const byte ECU_STATUS_CHECKSUM_ERROR = 3;
        private Log MyLog;
        private Port MyPort;
        private Login MyLogin;
        /// <summary>
        /// The single MSW image, created by the first MSW header; a second such header stops Parse
        /// with ERROR_WriteBlock_Multiple_SWs.
        /// </summary>
        private Software MySoftware;
        /// <summary>
        /// The CSW whose section is being parsed; hex records and the compressed tag in a CSW
        /// section go to it. It is also an element of MyCSWList.
        /// </summary>
        private Software MyCSW;
        /// <summary>
        /// All CSW images, re-sorted by id after every insertion; null when the package has no CSW
        /// section. The background run erases and writes them in this order.
        /// </summary>
        private List<Software> MyCSWList;
        private Dataset MyDataset;
        /// <summary>
        /// Set when the matching DST content section is seen; each section may appear once, and
        /// both feed the same MyDataset.
        /// </summary>
        private bool bDSTContent_1Found;
        private bool bDSTContent_2Found;
        private Downloader MyDownloader;
        /// <summary>
        /// Overall result that the getters report once m_progress shows no error. Starts as
        /// ERROR_WriteBlock_WriteBlockThreadNotRunning and is overwritten only at the end of the
        /// background run, by WriteBlockFailure or by the final success assignment.
        /// </summary>
        private ApciDef.ReturnCode WriteblockThreadRet;
        /// <summary>
        /// Running total counted by the PutIntelhexLine calls during Parse; the change across each
        /// call is added to the progress work total for that section.
        /// </summary>
        private uint ulNumberOfData;
        /// <summary>
        /// Running total of data the unit acknowledged during writing, summed from byte 3 of each
        /// accepted message.
        /// </summary>
        private uint ulNumberOfDataProgrammed;
        /// <summary>
        /// Highest baud rate the station may use. Parse lowers it to a rate the port supports, and
        /// MaxValidBaudrate caps each chosen rate at it.
        /// </summary>
        private uint ulStationMaxBaudRate;
        private ApciDef.ComProps MyComStruct;
        /// <summary>
        /// Settings shared by the parser, the section objects created with it, the baud rate choice
        /// and the background run: MID, passwords, delays, erase flags, area tables and rate
        /// tables. The area password bytes in it are filled during the run by ReadAreaPasswords.
        /// </summary>
        private WRITEBLOCKSTRUCT MyWriteBlockStruct;
        private ApciDef.Fingerprint MyInFingerPrintStruct;
        /// <summary>
        /// Progress and statistics tracker shared by the caller's getters and the background run;
        /// it also receives EndFail for the parse errors that Parse reports through it.
        /// </summary>
        private WriteBlockProgress m_progress;
        /// <summary>
        /// Created at the start of the background run and reset to default in the finally block of
        /// WriteblockThreadExFinally.
        /// </summary>
        private CBaudrate baudrate;

        /// <summary>
        /// Only stores the connection objects and limits; nothing is sent until Parse succeeds.
        /// ulMaxBaud becomes the station limit, which Parse may still lower.
        /// </summary>
        public WriteBlock(Port InPort, Login InLogin, ApciDef.ComProps pComStruct, ApciDef.Fingerprint pFingerPrintStruct, uint ulMaxBaud)
        {
            m_progress = new WriteBlockProgress();
            MyWriteBlockStruct = new WRITEBLOCKSTRUCT();
            MyPort = InPort;
            MyLogin = InLogin;
            bDSTContent_1Found = false;
            bDSTContent_2Found = false;
            ulNumberOfDataProgrammed = 0;
            ulNumberOfData = 0;
            ulStationMaxBaudRate = ulMaxBaud;
            WriteblockThreadRet = ApciDef.ReturnCode.ERROR_WriteBlock_WriteBlockThreadNotRunning;
            MyComStruct = pComStruct;
            MyInFingerPrintStruct = pFingerPrintStruct;
            MyLog = new Log();
        }

        /// <summary>
        /// Shorthand for GetProgressEx that discards the detailed progress structure.
        /// </summary>
        public ApciDef.ReturnCode GetProgress(out Byte percent, out uint perThousand)
        {
            ApciDef.ProgressStruct PStruct;
            return GetProgressEx(out percent, out perThousand, out PStruct);
        }

        /// <summary>
        /// Returns the tracker's error if it has one; otherwise returns WriteblockThreadRet. A
        /// caller therefore sees ERROR_WriteBlock_WriteBlockThreadNotRunning until the run
        /// finishes, and then the run's result.
        /// </summary>
        public ApciDef.ReturnCode GetProgressEx(out Byte percent, out uint perThousand, out ApciDef.ProgressStruct pProgressStruct)
        {
            ApciDef.ReturnCode uchRet = m_progress.GetProgress(out percent, out perThousand, out pProgressStruct);
            if (ApciDef.ReturnCode.NOERROR != uchRet)
            {
                return uchRet;
            }
            else
            {
                return WriteblockThreadRet;
            }
        }

        /// <summary>
        /// Statistics and failure details are read straight from the shared tracker; these
        /// pass-through methods keep no state of their own.
        /// </summary>
        public ApciDef.ReturnCode GetStatistics(out ApciDef.StatsTotalStruct pStatsTotalStruct,
                out ApciDef.StatsDswStruct pStatsDSWStruct,
                out ApciDef.StatsMswStruct pStatsMSWStruct,
                out ApciDef.StatsDstStruct pStatsDSTStruct,
                out Byte puchCSWCount)
        {
            return m_progress.GetStatistics(out pStatsTotalStruct, out pStatsDSWStruct, out pStatsMSWStruct, out pStatsDSTStruct, out puchCSWCount);
        }

        public ApciDef.ReturnCode GetNextStatisticsCSW(out ApciDef.StatsCswStruct pStatsCSWStruct)
        {
            return m_progress.GetNextStatisticsCSW(out pStatsCSWStruct);
        }

        public ApciDef.ReturnCode GetFailureInfo(out ApciDef.StatsFailureStruct pStatsFailureStruct)
        {
            return m_progress.GetFailureInfo(out pStatsFailureStruct);
        }

        /// <summary>
        /// Decodes the package bytes row by row on '\n', building settings and data images as it
        /// goes, then runs whole-package checks, settles the station baud rate and starts the
        /// background run. It returns NOERROR as soon as the run is started, and the run's outcome
        /// arrives later through GetProgressEx. Bytes after the last '\n' are never parsed, so
        /// every row must end with a line feed. bcanChangeBaud decides whether the baud rate
        /// section is recognised at all.
        /// </summary>
        public ApciDef.ReturnCode Parse(byte[] pMyBlock, bool bcanChangeBaud)
        {
            // Progress is enabled before parsing so that the work totals from hex records, and
            // EndFail from a parse error, are recorded.
            m_progress.Enable(true);

            char[] buffer = new char[10];
            int iTokenCount = 0;
            // Token slots for the current row. iTokenCount counts those filled and is reset before
            // the next row, so stale entries past it are never read.
            byte[][] pTokens = new byte[300][];
            SectionType iSequenceCode = SectionType.None;
            int iAreaIndex;
            uint ulValue;
            ApciDef.ReturnCode uchRet;
            byte uchRetLocal;
            // Scratch buffer for building each match token below; it is refilled from Salt before
            // every build, and each token takes only the prefix it needs.
            byte[] uc_SCRATCH = new byte[100];
            byte[] uc_SECTION_ECU = new byte[13];
            byte[] uc_SECTION_FLASH = new byte[8];
            byte[] uc_SECTION_EEPROM = new byte[8];
            byte[] uc_SECTION_AREAS = new byte[16];
            byte[] uc_SECTION_DOWNLOADER = new byte[12];
            byte[] uc_SECTION_MSW = new byte[12];
            byte[] uc_SECTION_CSW_PREFIX = new byte[12];
            byte[] uc_SECTION_DST_CONTENT_1 = new byte[14];
            byte[] uc_SECTION_DST_CONTENT_2 = new byte[14];
            byte[] uc_SECTION_BAUDRATES = new byte[11];
            byte[] uc_KEY_MID = new byte[3];
            byte[] uc_KEY_ECU_PN = new byte[6];
            byte[] uc_KEY_MSW_PN = new byte[6];
            byte[] uc_KEY_MSW_MAX_MESSAGE_LENGTH = new byte[20];
            byte[] uc_KEY_DL_MAX_MESSAGE_LENGTH = new byte[19];
            byte[] uc_KEY_FLASH_PARTIAL_ERASE = new byte[17];
            byte[] uc_KEY_FLASH_SYNC_ERASE = new byte[14];
            byte[] uc_VALUE_ENABLED = new byte[4];
            byte[] uc_KEY_FLASH_REPROGRAM_PW = new byte[16];
            byte[] uc_KEY_FLASH_ERASE_DELAY = new byte[15];
            byte[] uc_KEY_CHECKSUM_CALCULATION_DELAY = new byte[29];
            byte[] uc_KEY_MSW_RESTART_DELAY = new byte[15];
            byte[] uc_KEY_BAUDRATE_CHANGE_DELAY = new byte[19];
            byte[] uc_KEY_EEPROM_MASTER_PW = new byte[14];
            byte[] uc_KEY_AREA_IDS = new byte[6];
            byte[] uc_KEY_AREA_START_ADDRESSES = new byte[16];
            byte[] uc_KEY_AREA_END_ADDRESSES = new byte[14];
            byte[] uc_KEY_AREA_PW_ADDRESSES = new byte[15];
            byte[] uc_KEY_MSW_BAUDRATES = new byte[3];
            byte[] uc_KEY_DSW_BAUDRATES = new byte[3];
            byte[] uc_KEY_DST_BAUDRATES = new byte[3];
            // Salt holds the character codes of this fixed text and serves only as the key stream
            // from which the section and key tokens are built.
            char[] strErrFileBadLineDecoding = "Exception #%u (no message available).".ToCharArray();
            byte[] Salt = strErrFileBadLineDecoding.Select(x => (byte)x).ToArray();

            // The rate tables are zeroed because MaxValidBaudrate treats the first zero entry as
            // the end of a list; a list the package leaves out therefore stays empty and gets
            // 9600.
            MyWriteBlockStruct.uchNumberOfMSWBaudrates = 0;
            for (int i = 0; i < MyWriteBlockStruct.ulMSWBaudrate.Length; i++)
            {
                MyWriteBlockStruct.ulMSWBaudrate[i] = 0;
            }
            MyWriteBlockStruct.uchNumberOfDSWBaudrates = 0;
            for (int i = 0; i < MyWriteBlockStruct.ulDSWBaudrate.Length; i++)
            {
                MyWriteBlockStruct.ulDSWBaudrate[i] = 0;
            }

            MyWriteBlockStruct.uchNumberOfDSTBaudrates = 0;
            for (int i = 0; i < MyWriteBlockStruct.ulDSTBaudrate.Length; i++)
            {
                MyWriteBlockStruct.ulDSTBaudrate[i] = 0;
            }

            // Default for the erase and MSW restart delays, used unless the flash settings section
            // gives them: (retries + 3) receive timeouts. For example, 3 retries and a 500 receive
            // timeout give 6 × 500 = 3000, in the unit of receiveTimeout.
            uint ulKeepAliveDelay = (MyComStruct.numberOfRetries + 3u) * MyComStruct.receiveTimeout;
            MyWriteBlockStruct.ulFLASHEraseDelay = ulKeepAliveDelay;
            MyWriteBlockStruct.ulMSWRestartDelay = ulKeepAliveDelay;
            // Default pause handed to CBaudrate for rate changes, unless the settings give one.
            // Sync erase stays off unless enabled explicitly, which matters because CSW sections
            // require it.
            MyWriteBlockStruct.ulBaudrateChangeDelay = 100;
            MyWriteBlockStruct.bFLASHSyncErase = false;

            // Each match token is built the same way: copy a prefix of Salt into the scratch
            // buffer, XOR every byte with a fixed table, then copy the result into the token
            // array, whose size equals the prefix length.
            Array.Copy(Salt, uc_SCRATCH, 13);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3F;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x0B;
            uc_SCRATCH[4] ^= 0x15;
            uc_SCRATCH[5] ^= 0x06;
            uc_SCRATCH[6] ^= 0x08;
            uc_SCRATCH[7] ^= 0x03;
            uc_SCRATCH[8] ^= 0x27;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x45;
            uc_SCRATCH[11] ^= 0x4A;
            uc_SCRATCH[12] ^= 0x28;
            Array.Copy(uc_SCRATCH, uc_SECTION_ECU, 13);

            // The blocks that follow repeat that scheme, each with its own length and byte table;
            // only the array names show what each token is matched against.
            Array.Copy(Salt, uc_SCRATCH, 8);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x13;
            uc_SCRATCH[4] ^= 0x15;
            uc_SCRATCH[5] ^= 0x18;
            uc_SCRATCH[6] ^= 0x59;
            uc_SCRATCH[7] ^= 0x32;
            Array.Copy(uc_SCRATCH, uc_SECTION_FLASH, 8);

            // Its table differs from the one before only at byte 6, so the two tokens differ in a
            // single character.
            Array.Copy(Salt, uc_SCRATCH, 8);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x13;
            uc_SCRATCH[4] ^= 0x15;
            uc_SCRATCH[5] ^= 0x18;
            uc_SCRATCH[6] ^= 0x58;
            uc_SCRATCH[7] ^= 0x32;
            Array.Copy(uc_SCRATCH, uc_SECTION_EEPROM, 8);

            Array.Copy(Salt, uc_SCRATCH, 16);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x39;
            uc_SCRATCH[2] ^= 0x11;
            uc_SCRATCH[3] ^= 0x00;
            uc_SCRATCH[4] ^= 0x11;
            uc_SCRATCH[5] ^= 0x3D;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x09;
            uc_SCRATCH[8] ^= 0x01;
            uc_SCRATCH[9] ^= 0x6C;
            uc_SCRATCH[10] ^= 0x46;
            uc_SCRATCH[11] ^= 0x53;
            uc_SCRATCH[12] ^= 0x10;
            uc_SCRATCH[13] ^= 0x4C;
            uc_SCRATCH[14] ^= 0x19;
            uc_SCRATCH[15] ^= 0x33;
            Array.Copy(uc_SCRATCH, uc_SECTION_AREAS, 16);

            Array.Copy(Salt, uc_SCRATCH, 11);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3A;
            uc_SCRATCH[2] ^= 0x02;
            uc_SCRATCH[3] ^= 0x10;
            uc_SCRATCH[4] ^= 0x14;
            uc_SCRATCH[5] ^= 0x26;
            uc_SCRATCH[6] ^= 0x08;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x53;
            uc_SCRATCH[10] ^= 0x7E;
            Array.Copy(uc_SCRATCH, uc_SECTION_BAUDRATES, 11);

            Array.Copy(Salt, uc_SCRATCH, 12);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3C;
            uc_SCRATCH[2] ^= 0x30;
            uc_SCRATCH[3] ^= 0x32;
            uc_SCRATCH[4] ^= 0x33;
            uc_SCRATCH[5] ^= 0x1B;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x57;
            uc_SCRATCH[11] ^= 0x78;
            Array.Copy(uc_SCRATCH, uc_SECTION_DOWNLOADER, 12);

            // Differs from the downloader table only at byte 1.
            Array.Copy(Salt, uc_SCRATCH, 12);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x35;
            uc_SCRATCH[2] ^= 0x30;
            uc_SCRATCH[3] ^= 0x32;
            uc_SCRATCH[4] ^= 0x33;
            uc_SCRATCH[5] ^= 0x1B;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x57;
            uc_SCRATCH[11] ^= 0x78;
            Array.Copy(uc_SCRATCH, uc_SECTION_MSW, 12);

            Array.Copy(Salt, uc_SCRATCH, 12);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3B;
            uc_SCRATCH[2] ^= 0x30;
            uc_SCRATCH[3] ^= 0x32;
            uc_SCRATCH[4] ^= 0x33;
            uc_SCRATCH[5] ^= 0x1B;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x57;
            uc_SCRATCH[11] ^= 0x7A;
            // Only the first 12 bytes of a header token are compared with this prefix; the
            // characters after it carry the CSW id.
            Array.Copy(uc_SCRATCH, uc_SECTION_CSW_PREFIX, 12);

            Array.Copy(Salt, uc_SCRATCH, 14);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3C;
            uc_SCRATCH[2] ^= 0x30;
            uc_SCRATCH[3] ^= 0x31;
            uc_SCRATCH[4] ^= 0x33;
            uc_SCRATCH[5] ^= 0x1B;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x57;
            uc_SCRATCH[11] ^= 0x7A;
            uc_SCRATCH[12] ^= 0x44;
            uc_SCRATCH[13] ^= 0x7D;
            // The two DST content tokens differ only at byte 12.
            Array.Copy(uc_SCRATCH, uc_SECTION_DST_CONTENT_1, 14);

            Array.Copy(Salt, uc_SCRATCH, 14);
            uc_SCRATCH[0] ^= 0x1E;
            uc_SCRATCH[1] ^= 0x3C;
            uc_SCRATCH[2] ^= 0x30;
            uc_SCRATCH[3] ^= 0x31;
            uc_SCRATCH[4] ^= 0x33;
            uc_SCRATCH[5] ^= 0x1B;
            uc_SCRATCH[6] ^= 0x07;
            uc_SCRATCH[7] ^= 0x1B;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x4E;
            uc_SCRATCH[10] ^= 0x57;
            uc_SCRATCH[11] ^= 0x7A;
            uc_SCRATCH[12] ^= 0x47;
            uc_SCRATCH[13] ^= 0x7D;
            Array.Copy(uc_SCRATCH, uc_SECTION_DST_CONTENT_2, 14);

            Array.Copy(Salt, uc_SCRATCH, 3);
            uc_SCRATCH[0] ^= 0x08;
            uc_SCRATCH[1] ^= 0x31;
            uc_SCRATCH[2] ^= 0x27;
            Array.Copy(uc_SCRATCH, uc_KEY_MID, 3);

            Array.Copy(Salt, uc_SCRATCH, 6);
            uc_SCRATCH[0] ^= 0x00;
            uc_SCRATCH[1] ^= 0x3B;
            uc_SCRATCH[2] ^= 0x36;
            uc_SCRATCH[3] ^= 0x3A;
            uc_SCRATCH[4] ^= 0x20;
            uc_SCRATCH[5] ^= 0x3A;
            Array.Copy(uc_SCRATCH, uc_KEY_ECU_PN, 6);

            Array.Copy(Salt, uc_SCRATCH, 6);
            uc_SCRATCH[0] ^= 0x08;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x34;
            uc_SCRATCH[3] ^= 0x3A;
            uc_SCRATCH[4] ^= 0x20;
            uc_SCRATCH[5] ^= 0x3A;
            Array.Copy(uc_SCRATCH, uc_KEY_MSW_PN, 6);

            Array.Copy(Salt, uc_SCRATCH, 20);
            uc_SCRATCH[0] ^= 0x08;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x34;
            uc_SCRATCH[3] ^= 0x3A;
            uc_SCRATCH[4] ^= 0x3D;
            uc_SCRATCH[5] ^= 0x15;
            uc_SCRATCH[6] ^= 0x11;
            uc_SCRATCH[7] ^= 0x22;
            uc_SCRATCH[8] ^= 0x0B;
            uc_SCRATCH[9] ^= 0x53;
            uc_SCRATCH[10] ^= 0x50;
            uc_SCRATCH[11] ^= 0x44;
            uc_SCRATCH[12] ^= 0x12;
            uc_SCRATCH[13] ^= 0x45;
            uc_SCRATCH[14] ^= 0x64;
            uc_SCRATCH[15] ^= 0x0B;
            uc_SCRATCH[16] ^= 0x01;
            uc_SCRATCH[17] ^= 0x47;
            uc_SCRATCH[18] ^= 0x19;
            uc_SCRATCH[19] ^= 0x0D;
            Array.Copy(uc_SCRATCH, uc_KEY_MSW_MAX_MESSAGE_LENGTH, 20);

            Array.Copy(Salt, uc_SCRATCH, 19);
            uc_SCRATCH[0] ^= 0x01;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x3C;
            uc_SCRATCH[3] ^= 0x28;
            uc_SCRATCH[4] ^= 0x11;
            uc_SCRATCH[5] ^= 0x0C;
            uc_SCRATCH[6] ^= 0x24;
            uc_SCRATCH[7] ^= 0x0A;
            uc_SCRATCH[8] ^= 0x1D;
            uc_SCRATCH[9] ^= 0x53;
            uc_SCRATCH[10] ^= 0x42;
            uc_SCRATCH[11] ^= 0x42;
            uc_SCRATCH[12] ^= 0x10;
            uc_SCRATCH[13] ^= 0x6C;
            uc_SCRATCH[14] ^= 0x4D;
            uc_SCRATCH[15] ^= 0x00;
            uc_SCRATCH[16] ^= 0x08;
            uc_SCRATCH[17] ^= 0x54;
            uc_SCRATCH[18] ^= 0x05;
            Array.Copy(uc_SCRATCH, uc_KEY_DL_MAX_MESSAGE_LENGTH, 19);

            Array.Copy(Salt, uc_SCRATCH, 17);
            uc_SCRATCH[0] ^= 0x03;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x22;
            uc_SCRATCH[3] ^= 0x36;
            uc_SCRATCH[4] ^= 0x38;
            uc_SCRATCH[5] ^= 0x24;
            uc_SCRATCH[6] ^= 0x08;
            uc_SCRATCH[7] ^= 0x1D;
            uc_SCRATCH[8] ^= 0x1A;
            uc_SCRATCH[9] ^= 0x49;
            uc_SCRATCH[10] ^= 0x42;
            uc_SCRATCH[11] ^= 0x49;
            uc_SCRATCH[12] ^= 0x30;
            uc_SCRATCH[13] ^= 0x52;
            uc_SCRATCH[14] ^= 0x49;
            uc_SCRATCH[15] ^= 0x1D;
            uc_SCRATCH[16] ^= 0x0A;
            Array.Copy(uc_SCRATCH, uc_KEY_FLASH_PARTIAL_ERASE, 17);

            Array.Copy(Salt, uc_SCRATCH, 14);
            uc_SCRATCH[0] ^= 0x03;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x22;
            uc_SCRATCH[3] ^= 0x36;
            uc_SCRATCH[4] ^= 0x38;
            uc_SCRATCH[5] ^= 0x27;
            uc_SCRATCH[6] ^= 0x10;
            uc_SCRATCH[7] ^= 0x01;
            uc_SCRATCH[8] ^= 0x0D;
            uc_SCRATCH[9] ^= 0x65;
            uc_SCRATCH[10] ^= 0x51;
            uc_SCRATCH[11] ^= 0x44;
            uc_SCRATCH[12] ^= 0x06;
            uc_SCRATCH[13] ^= 0x45;
            Array.Copy(uc_SCRATCH, uc_KEY_FLASH_SYNC_ERASE, 14);

            // Value token that turns on either erase flag; any other value turns the flag off.
            Array.Copy(Salt, uc_SCRATCH, 4);
            uc_SCRATCH[0] ^= 0x11;
            uc_SCRATCH[1] ^= 0x0A;
            uc_SCRATCH[2] ^= 0x16;
            uc_SCRATCH[3] ^= 0x00;
            Array.Copy(uc_SCRATCH, uc_VALUE_ENABLED, 4);

            Array.Copy(Salt, uc_SCRATCH, 16);
            uc_SCRATCH[0] ^= 0x03;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x22;
            uc_SCRATCH[3] ^= 0x36;
            uc_SCRATCH[4] ^= 0x38;
            uc_SCRATCH[5] ^= 0x26;
            uc_SCRATCH[6] ^= 0x0C;
            uc_SCRATCH[7] ^= 0x1F;
            uc_SCRATCH[8] ^= 0x1C;
            uc_SCRATCH[9] ^= 0x4F;
            uc_SCRATCH[10] ^= 0x44;
            uc_SCRATCH[11] ^= 0x57;
            uc_SCRATCH[12] ^= 0x14;
            uc_SCRATCH[13] ^= 0x4D;
            uc_SCRATCH[14] ^= 0x78;
            uc_SCRATCH[15] ^= 0x39;
            Array.Copy(uc_SCRATCH, uc_KEY_FLASH_REPROGRAM_PW, 16);

            Array.Copy(Salt, uc_SCRATCH, 15);
            uc_SCRATCH[0] ^= 0x03;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x22;
            uc_SCRATCH[3] ^= 0x36;
            uc_SCRATCH[4] ^= 0x38;
            uc_SCRATCH[5] ^= 0x31;
            uc_SCRATCH[6] ^= 0x1B;
            uc_SCRATCH[7] ^= 0x0E;
            uc_SCRATCH[8] ^= 0x1D;
            uc_SCRATCH[9] ^= 0x45;
            uc_SCRATCH[10] ^= 0x67;
            uc_SCRATCH[11] ^= 0x40;
            uc_SCRATCH[12] ^= 0x19;
            uc_SCRATCH[13] ^= 0x41;
            uc_SCRATCH[14] ^= 0x51;
            Array.Copy(uc_SCRATCH, uc_KEY_FLASH_ERASE_DELAY, 15);

            Array.Copy(Salt, uc_SCRATCH, 29);
            uc_SCRATCH[0] ^= 0x03;
            uc_SCRATCH[1] ^= 0x34;
            uc_SCRATCH[2] ^= 0x22;
            uc_SCRATCH[3] ^= 0x36;
            uc_SCRATCH[4] ^= 0x38;
            uc_SCRATCH[5] ^= 0x37;
            uc_SCRATCH[6] ^= 0x01;
            uc_SCRATCH[7] ^= 0x0A;
            uc_SCRATCH[8] ^= 0x0D;
            uc_SCRATCH[9] ^= 0x4B;
            uc_SCRATCH[10] ^= 0x50;
            uc_SCRATCH[11] ^= 0x50;
            uc_SCRATCH[12] ^= 0x18;
            uc_SCRATCH[13] ^= 0x63;
            uc_SCRATCH[14] ^= 0x49;
            uc_SCRATCH[15] ^= 0x02;
            uc_SCRATCH[16] ^= 0x0C;
            uc_SCRATCH[17] ^= 0x55;
            uc_SCRATCH[18] ^= 0x01;
            uc_SCRATCH[19] ^= 0x04;
            uc_SCRATCH[20] ^= 0x07;
            uc_SCRATCH[21] ^= 0x1A;
            uc_SCRATCH[22] ^= 0x0E;
            uc_SCRATCH[23] ^= 0x09;
            uc_SCRATCH[24] ^= 0x21;
            uc_SCRATCH[25] ^= 0x45;
            uc_SCRATCH[26] ^= 0x0D;
            uc_SCRATCH[27] ^= 0x17;
            uc_SCRATCH[28] ^= 0x18;
            Array.Copy(uc_SCRATCH, uc_KEY_CHECKSUM_CALCULATION_DELAY, 29);

            Array.Copy(Salt, uc_SCRATCH, 15);
            uc_SCRATCH[0] ^= 0x08;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x34;
            uc_SCRATCH[3] ^= 0x37;
            uc_SCRATCH[4] ^= 0x15;
            uc_SCRATCH[5] ^= 0x07;
            uc_SCRATCH[6] ^= 0x1D;
            uc_SCRATCH[7] ^= 0x0E;
            uc_SCRATCH[8] ^= 0x1C;
            uc_SCRATCH[9] ^= 0x54;
            uc_SCRATCH[10] ^= 0x67;
            uc_SCRATCH[11] ^= 0x40;
            uc_SCRATCH[12] ^= 0x19;
            uc_SCRATCH[13] ^= 0x41;
            uc_SCRATCH[14] ^= 0x51;
            Array.Copy(uc_SCRATCH, uc_KEY_MSW_RESTART_DELAY, 15);

            Array.Copy(Salt, uc_SCRATCH, 19);
            uc_SCRATCH[0] ^= 0x07;
            uc_SCRATCH[1] ^= 0x19;
            uc_SCRATCH[2] ^= 0x16;
            uc_SCRATCH[3] ^= 0x01;
            uc_SCRATCH[4] ^= 0x02;
            uc_SCRATCH[5] ^= 0x15;
            uc_SCRATCH[6] ^= 0x1D;
            uc_SCRATCH[7] ^= 0x0A;
            uc_SCRATCH[8] ^= 0x2D;
            uc_SCRATCH[9] ^= 0x48;
            uc_SCRATCH[10] ^= 0x42;
            uc_SCRATCH[11] ^= 0x4B;
            uc_SCRATCH[12] ^= 0x12;
            uc_SCRATCH[13] ^= 0x45;
            uc_SCRATCH[14] ^= 0x6C;
            uc_SCRATCH[15] ^= 0x0B;
            uc_SCRATCH[16] ^= 0x03;
            uc_SCRATCH[17] ^= 0x41;
            uc_SCRATCH[18] ^= 0x14;
            Array.Copy(uc_SCRATCH, uc_KEY_BAUDRATE_CHANGE_DELAY, 19);

            Array.Copy(Salt, uc_SCRATCH, 14);
            uc_SCRATCH[0] ^= 0x00;
            uc_SCRATCH[1] ^= 0x3D;
            uc_SCRATCH[2] ^= 0x33;
            uc_SCRATCH[3] ^= 0x37;
            uc_SCRATCH[4] ^= 0x3F;
            uc_SCRATCH[5] ^= 0x39;
            uc_SCRATCH[6] ^= 0x24;
            uc_SCRATCH[7] ^= 0x0E;
            uc_SCRATCH[8] ^= 0x1D;
            uc_SCRATCH[9] ^= 0x54;
            uc_SCRATCH[10] ^= 0x46;
            uc_SCRATCH[11] ^= 0x57;
            uc_SCRATCH[12] ^= 0x25;
            uc_SCRATCH[13] ^= 0x77;
            Array.Copy(uc_SCRATCH, uc_KEY_EEPROM_MASTER_PW, 14);

            Array.Copy(Salt, uc_SCRATCH, 6);
            uc_SCRATCH[0] ^= 0x04;
            uc_SCRATCH[1] ^= 0x0A;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x04;
            uc_SCRATCH[4] ^= 0x39;
            uc_SCRATCH[5] ^= 0x10;
            Array.Copy(uc_SCRATCH, uc_KEY_AREA_IDS, 6);

            Array.Copy(Salt, uc_SCRATCH, 16);
            uc_SCRATCH[0] ^= 0x04;
            uc_SCRATCH[1] ^= 0x0A;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x04;
            uc_SCRATCH[4] ^= 0x23;
            uc_SCRATCH[5] ^= 0x00;
            uc_SCRATCH[6] ^= 0x08;
            uc_SCRATCH[7] ^= 0x1D;
            uc_SCRATCH[8] ^= 0x1A;
            uc_SCRATCH[9] ^= 0x61;
            uc_SCRATCH[10] ^= 0x47;
            uc_SCRATCH[11] ^= 0x41;
            uc_SCRATCH[12] ^= 0x07;
            uc_SCRATCH[13] ^= 0x45;
            uc_SCRATCH[14] ^= 0x5B;
            uc_SCRATCH[15] ^= 0x1D;
            Array.Copy(uc_SCRATCH, uc_KEY_AREA_START_ADDRESSES, 16);

            Array.Copy(Salt, uc_SCRATCH, 14);
            uc_SCRATCH[0] ^= 0x04;
            uc_SCRATCH[1] ^= 0x0A;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x04;
            uc_SCRATCH[4] ^= 0x35;
            uc_SCRATCH[5] ^= 0x1A;
            uc_SCRATCH[6] ^= 0x0D;
            uc_SCRATCH[7] ^= 0x2E;
            uc_SCRATCH[8] ^= 0x0A;
            uc_SCRATCH[9] ^= 0x44;
            uc_SCRATCH[10] ^= 0x51;
            uc_SCRATCH[11] ^= 0x40;
            uc_SCRATCH[12] ^= 0x06;
            uc_SCRATCH[13] ^= 0x53;
            Array.Copy(uc_SCRATCH, uc_KEY_AREA_END_ADDRESSES, 14);

            Array.Copy(Salt, uc_SCRATCH, 15);
            uc_SCRATCH[0] ^= 0x04;
            uc_SCRATCH[1] ^= 0x0A;
            uc_SCRATCH[2] ^= 0x06;
            uc_SCRATCH[3] ^= 0x04;
            uc_SCRATCH[4] ^= 0x22;
            uc_SCRATCH[5] ^= 0x23;
            uc_SCRATCH[6] ^= 0x39;
            uc_SCRATCH[7] ^= 0x38;
            uc_SCRATCH[8] ^= 0x2F;
            uc_SCRATCH[9] ^= 0x44;
            uc_SCRATCH[10] ^= 0x47;
            uc_SCRATCH[11] ^= 0x57;
            uc_SCRATCH[12] ^= 0x10;
            uc_SCRATCH[13] ^= 0x53;
            uc_SCRATCH[14] ^= 0x5B;
            Array.Copy(uc_SCRATCH, uc_KEY_AREA_PW_ADDRESSES, 15);

            // The DSW, MSW and DST keys share one 3-byte length and differ only in their first or
            // last byte.
            Array.Copy(Salt, uc_SCRATCH, 3);
            uc_SCRATCH[0] ^= 0x01;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x34;
            Array.Copy(uc_SCRATCH, uc_KEY_DSW_BAUDRATES, 3);

            Array.Copy(Salt, uc_SCRATCH, 3);
            uc_SCRATCH[0] ^= 0x08;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x34;
            Array.Copy(uc_SCRATCH, uc_KEY_MSW_BAUDRATES, 3);

            Array.Copy(Salt, uc_SCRATCH, 3);
            uc_SCRATCH[0] ^= 0x01;
            uc_SCRATCH[1] ^= 0x2B;
            uc_SCRATCH[2] ^= 0x37;
            Array.Copy(uc_SCRATCH, uc_KEY_DST_BAUDRATES, 3);

            // Row separators are space, comma, tab, carriage return and the null character, and
            // the unset slots 5 to 9 are null as well. Carriage return makes CRLF rows split like
            // LF rows, and null removes the zero padding of the row buffer. '=' is not a
            // separator, so a setting needs it as a separate token.
            buffer[0] = ' ';
            buffer[1] = ',';
            buffer[2] = '\t';
            buffer[3] = '\r';
            buffer[4] = '\0';

            // currentPosition is the start of a row and lineBreakPosition its end. The loop stops
            // when no further '\n' exists, leaving any tail without a line ending for the check
            // after the loop.
            int currentPosition = 0;
            int lineBreakPosition = Array.IndexOf(pMyBlock, (byte)'\n', currentPosition);
            try
            {
            while (lineBreakPosition != -1)
            {
                // Two adjacent line feeds give an empty row, which is skipped without splitting.
                if (currentPosition == lineBreakPosition)
                {
                    iTokenCount = 0;
                    //Skip empty rows.
                    currentPosition = lineBreakPosition + 1;
                    lineBreakPosition = Array.IndexOf(pMyBlock, (byte)'\n', currentPosition);
                    continue;
                }
                // For a 43-byte row the buffer is 524 bytes, with 481 zero bytes after the text
                // that the null separator removes.
                byte[] singleRow = new byte[Math.Max(MaxIntelHexRow, lineBreakPosition - currentPosition)];
                Array.Copy(pMyBlock, currentPosition, singleRow, 0, lineBreakPosition - currentPosition);
                string[] temp = Extensions.ToLatin1String(singleRow).Split(buffer, StringSplitOptions.RemoveEmptyEntries);
                // A row holding only separators, such as a lone carriage return, yields no tokens
                // and is skipped like an empty row.
                if (!temp.Any())
                {
                    //File contains an empty row.
                    iTokenCount = 0;
                    currentPosition = lineBreakPosition + 1;
                    lineBreakPosition = Array.IndexOf(pMyBlock, (byte)'\n', currentPosition);
                    continue;
                }
                // Grows the slot array when a row has more tokens than slots, such as a long area
                // list; the array is never shrunk.
                if (temp.Length > pTokens.Length)
                {
                    pTokens = new byte[temp.Length][];
                }
                foreach (string t in temp)
                {
                    string sToken = t;
                    // Tokens are stored as bytes by casting each char, keeping only its low 8
                    // bits.
                    pTokens[iTokenCount++] = sToken.ToCharArray().Select(x => (byte)x).ToArray();
                }
                // s is the first token as text: the whole record on ':' rows, and the candidate
                // compressed tag on other rows.
                string s = Extensions.ToLatin1String(pTokens[0]);
                // The first character of the first token picks the row kind: '#' comment, ':' hex
                // record, '[' section header, anything else a setting or tag row.
                if (pTokens[0][0] == '#')
                {
                    //Comment line, skip it.
                }
                else if (pTokens[0][0] == ':')
                {
                    //Start code row
                    uint uiTemp = ulNumberOfData;

                    // Records go to the object of the current section; records in the ECU,
                    // settings, area, baud rate or unknown sections fall to the default branch and
                    // are ignored.
                    switch (iSequenceCode)
                    {
                        case SectionType.Downloader:
                            // PutIntelhexLine returns 0 for an accepted record, 1 for a malformed
                            // one and anything else for an internal error; each error ends the
                            // progress as failed and aborts Parse.
                            uchRetLocal = MyDownloader.PutIntelhexLine(s, ref ulNumberOfData);
                            m_progress.IncrementWorkTotal(ApciDef.StepType.Downloader, (ulNumberOfData - uiTemp), 1);
                            if (uchRetLocal == 0)
                            {
                                //No error.
                            }
                            else if (uchRetLocal == 1)
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_DL);
                                return ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_DL;
                            }
                            else
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                                MyLog.InsertUnexpectedError("M8002 C0001");
                                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        // MySoftware exists here because entering the MSW section created it.
                        case SectionType.Msw:
                            uchRetLocal = MySoftware.PutIntelhexLine(s, ref ulNumberOfData);
                            m_progress.IncrementWorkTotal(ApciDef.StepType.Software_MSW, (ulNumberOfData - uiTemp), 1);
                            if (uchRetLocal == 0)
                            {
                                //No error.
                            }
                            else if (uchRetLocal == 1)
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_Software);
                                return ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_Software;
                            }
                            else
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                                MyLog.InsertUnexpectedError("M8002 C0002");
                                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        // Both DST content sections feed the one shared Dataset.
                        case SectionType.DstContent1:
                        case SectionType.DstContent2:
                            uchRetLocal = MyDataset.PutIntelhexLine(s, ref ulNumberOfData);
                            m_progress.IncrementWorkTotal(ApciDef.StepType.DstWriteBlock, (ulNumberOfData - uiTemp), 1);
                            if (uchRetLocal == 0)
                            {
                                //No error.
                            }
                            else if (uchRetLocal == 1)
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Bad_CPI_Data);
                                return ApciDef.ReturnCode.ERROR_WriteBlock_Bad_CPI_Data;
                            }
                            else
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                                MyLog.InsertUnexpectedError("M8002 C0003");
                                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        case SectionType.Csw:
                            uchRetLocal = MyCSW.PutIntelhexLine(s, ref ulNumberOfData);
                            // CSW work is totalled under the CSW's own id, so the tracker keeps
                            // one total per CSW; the other sections pass 1.
                            m_progress.IncrementWorkTotal(ApciDef.StepType.Software_CSW, (ulNumberOfData - uiTemp), MyCSW.GetId());
                            if (uchRetLocal == 0)
                            {
                                //No error.
                            }
                            else if (uchRetLocal == 1)
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_Software);
                                return ApciDef.ReturnCode.ERROR_WriteBlock_BadIntelHex_Software;
                            }
                            else
                            {
                                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                                MyLog.InsertUnexpectedError("M8002 C0002");
                                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        default:
                            //No action needed.
                            break;
                    }
                }
                else if (pTokens[0][0] == '[')
                {
                    // Section
                    if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_ECU))
                    {
                        iSequenceCode = SectionType.Ecu;
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_FLASH))
                    {
                        iSequenceCode = SectionType.FlashSettings;
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_EEPROM))
                    {
                        iSequenceCode = SectionType.Eeprom;
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_AREAS))
                    {
                        iSequenceCode = SectionType.Areas;
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_DOWNLOADER))
                    {
                        iSequenceCode = SectionType.Downloader;
                        // The first downloader header creates the Downloader that receives the
                        // records; a second one stops parsing.
                        if (MyDownloader == null)
                        {
                            MyDownloader = new Downloader(MyWriteBlockStruct);
                        }
                        else
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_DLs);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_DLs;
                        }
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_MSW))
                    {
                        iSequenceCode = SectionType.Msw;
                        // Same single-instance rule as the downloader, applied to the MSW.
                        if (MySoftware == null)
                        {
                            MySoftware = new Software(MyWriteBlockStruct);
                        }
                        else
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_SWs);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_SWs;
                        }
                    }
                    else if (pTokens[0].Take(uc_SECTION_CSW_PREFIX.Length).ToArray().SequenceEqualIgnoreCase(uc_SECTION_CSW_PREFIX))
                    {
                        iSequenceCode = SectionType.Csw;
                        // The id is the text between the prefix and the last character of the
                        // header token. For example, a 15-byte header token with the 12-byte
                        // prefix gives iLen 2, so a two-digit id is parsed.
                        int iLen = pTokens[0].Length - uc_SECTION_CSW_PREFIX.Length - 1;
                        char[] strID = new char[iLen];
                        Array.Copy(pTokens[0], uc_SECTION_CSW_PREFIX.Length, strID, 0, iLen);
                        int nCSWId = int.Parse(new string(strID));
                        // Ids must lie in 1..255 so they fit the byte that SetId and GetId use.
                        if (nCSWId < 1 || nCSWId > 255)
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_SW_Id_Range);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_SW_Id_Range;
                        }
                        if (MyCSWList == null)
                        {
                            MyCSWList = new List<Software>();
                        }
                        // The duplicate check uses the byte-cast id, which equals the parsed value
                        // because of the range check above.
                        if (MyCSWList.Any(x => x.GetId() == (byte)nCSWId))
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_SW_Id_Duplicate);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_SW_Id_Duplicate;
                        }
                        // A new Software object becomes the current CSW, so the records and the
                        // compressed tag that follow attach to it.
                        MyCSW = new Software(MyWriteBlockStruct);
                        MyCSW.SetId((byte)nCSWId);
                        MyCSWList.Add(MyCSW);
                        // Because the list is re-sorted after each insertion, the write order and
                        // the order checks after parsing follow id order, not the order of
                        // sections in the package.
                        MyCSWList = MyCSWList.OrderBy(x => x.GetId()).ToList();
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_DST_CONTENT_1))
                    {
                        iSequenceCode = SectionType.DstContent1;
                        // Each DST content section may appear once; whichever of the two comes
                        // first creates the Dataset.
                        if (bDSTContent_1Found)
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_CPI1);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_CPI1;
                        }
                        else
                        {
                            bDSTContent_1Found = true;
                            if (MyDataset == null)
                            {
                                MyDataset = new Dataset(MyWriteBlockStruct);
                            }
                        }
                    }
                    else if (pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_DST_CONTENT_2))
                    {
                        iSequenceCode = SectionType.DstContent2;
                        if (bDSTContent_2Found)
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_CPI2);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_Multiple_CPI2;
                        }
                        else
                        {
                            bDSTContent_2Found = true;
                            if (MyDataset == null)
                            {
                                MyDataset = new Dataset(MyWriteBlockStruct);
                            }
                        }
                    }
                    else if (bcanChangeBaud && pTokens[0].SequenceEqualIgnoreCase(uc_SECTION_BAUDRATES))
                    {
                        iSequenceCode = SectionType.Baudrates;
                    }
                    else
                    {
                        iSequenceCode = SectionType.None; //Unknown sequence marker.
                    }
                }
                else
                {
                    // A setting row needs at least three tokens, with the second starting with
                    // '=', as in KEY = VALUE; values start at token 2. Rows that fail this test
                    // are only checked for the compressed tag.
                    if (iTokenCount >= 3 && pTokens[1][0] == (byte)'=')
                    {
                        switch (iSequenceCode)
                        {
                            case SectionType.Ecu:
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_MID))
                                {
                                    // byte.Parse reads decimal text in 0..255 and throws on
                                    // anything else.
                                    MyWriteBlockStruct.uchMID =
                                        byte.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_ECU_PN))
                                {
                                    // Part numbers are copied byte for byte, cut to the field
                                    // length; a shorter value leaves the rest of the field as it
                                    // was.
                                    Array.Copy(pTokens[2], MyWriteBlockStruct.chECU_PN, Math.Min(pTokens[2].Length, MyWriteBlockStruct.chECU_PN.Length));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_MSW_PN))
                                {
                                    Array.Copy(pTokens[2], MyWriteBlockStruct.chMSW_PN, Math.Min(pTokens[2].Length, MyWriteBlockStruct.chMSW_PN.Length));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_MSW_MAX_MESSAGE_LENGTH))
                                {
                                    MyWriteBlockStruct.uchMSW_MaxMessageLength =
                                        byte.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                break;
                            case SectionType.FlashSettings:
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_DL_MAX_MESSAGE_LENGTH))
                                {
                                    MyWriteBlockStruct.uchDL_MaxMessageLength =
                                        byte.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_FLASH_PARTIAL_ERASE))
                                {
                                    // Only the enabled value token, ignoring case, sets the flag;
                                    // any other value clears it.
                                    if (pTokens[2].SequenceEqualIgnoreCase(uc_VALUE_ENABLED))
                                    {
                                        MyWriteBlockStruct.bFLASHPartialErase = true;
                                    }
                                    else
                                    {
                                        MyWriteBlockStruct.bFLASHPartialErase = false;
                                    }
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_FLASH_SYNC_ERASE))
                                {
                                    if (pTokens[2].SequenceEqualIgnoreCase(uc_VALUE_ENABLED))
                                    {
                                        MyWriteBlockStruct.bFLASHSyncErase = true;
                                    }
                                    else
                                    {
                                        MyWriteBlockStruct.bFLASHSyncErase = false;
                                    }
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_FLASH_REPROGRAM_PW))
                                {
                                    // Passwords are read as hex and split into low and high bytes;
                                    // for example, 1A2B gives PWL 0x2B and PWH 0x1A. Bits above 16
                                    // are dropped.
                                    ulValue = uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()),
                                        System.Globalization.NumberStyles.AllowHexSpecifier);
                                    MyWriteBlockStruct.uchFLASHReprogramPWL = (byte)(ulValue & 0x000000FF);
                                    MyWriteBlockStruct.uchFLASHReprogramPWH = (byte)((ulValue & 0x0000FF00) >> 8);
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_FLASH_ERASE_DELAY))
                                {
                                    // Delays are decimal and replace the defaults set before
                                    // parsing.
                                    MyWriteBlockStruct.ulFLASHEraseDelay =
                                        uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_CHECKSUM_CALCULATION_DELAY))
                                {
                                    MyWriteBlockStruct.ulFLASHChecksumCalculationDelay =
                                        uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_MSW_RESTART_DELAY))
                                {
                                    MyWriteBlockStruct.ulMSWRestartDelay =
                                        uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_BAUDRATE_CHANGE_DELAY))
                                {
                                    MyWriteBlockStruct.ulBaudrateChangeDelay =
                                        uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()));
                                }
                                break;
                            case SectionType.Eeprom:
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_EEPROM_MASTER_PW))
                                {
                                    ulValue = uint.Parse(new string(pTokens[2].Select(x => (char)x).ToArray()),
                                        System.Globalization.NumberStyles.AllowHexSpecifier);
                                    MyWriteBlockStruct.uchEEPROMMasterPWL = (byte)(ulValue & 0x000000FF);
                                    MyWriteBlockStruct.uchEEPROMMasterPWH = (byte)((ulValue & 0x0000FF00) >> 8);
                                }
                                break;
                            case SectionType.Areas:
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_AREA_IDS))
                                {
                                    // The area count is capped by the shortest of the four
                                    // per-area arrays, since every area needs an id, a password
                                    // address and both password bytes.
                                    int iMaxAreas = Math.Min(MyWriteBlockStruct.uchAreaId.Length,
                                        Math.Min(MyWriteBlockStruct.ulAreaRWPWAdress.Length,
                                            Math.Min(MyWriteBlockStruct.uchAreaPWH.Length, MyWriteBlockStruct.uchAreaPWL.Length)));
                                    // The count is the number of values after '='; for example,
                                    // KEY = 1, 2, 3 splits into five tokens and gives three areas.
                                    MyWriteBlockStruct.uchNumberOfAreas = (byte)Math.Min(iTokenCount - 2, iMaxAreas);
                                    for (iAreaIndex = 2; iAreaIndex < iTokenCount && iAreaIndex - 2 < MyWriteBlockStruct.uchAreaId.Length; iAreaIndex++)
                                    {
                                        // Area ids are decimal and only the low byte is kept; the
                                        // start, end and password addresses below are hex.
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()));
                                        MyWriteBlockStruct.uchAreaId[iAreaIndex - 2] = (byte)(ulValue & 0x000000FF);
                                    }
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_AREA_START_ADDRESSES))
                                {
                                    // Each address list fills its array from index 0 and stops at
                                    // the array length, dropping any further values.
                                    for (iAreaIndex = 2; iAreaIndex < iTokenCount && iAreaIndex - 2 < MyWriteBlockStruct.ulAreaStartAdress.Length; iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()),
                                            System.Globalization.NumberStyles.AllowHexSpecifier);
                                        MyWriteBlockStruct.ulAreaStartAdress[iAreaIndex - 2] = ulValue;
                                    }
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_AREA_END_ADDRESSES))
                                {
                                    for (iAreaIndex = 2; iAreaIndex < iTokenCount && iAreaIndex - 2 < MyWriteBlockStruct.ulAreaEndAdress.Length; iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()),
                                            System.Globalization.NumberStyles.AllowHexSpecifier);
                                        MyWriteBlockStruct.ulAreaEndAdress[iAreaIndex - 2] = ulValue;
                                    }
                                }
                                else if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_AREA_PW_ADDRESSES))
                                {
                                    for (iAreaIndex = 2; iAreaIndex < iTokenCount && iAreaIndex - 2 < MyWriteBlockStruct.ulAreaRWPWAdress.Length; iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()),
                                            System.Globalization.NumberStyles.AllowHexSpecifier);
                                        MyWriteBlockStruct.ulAreaRWPWAdress[iAreaIndex - 2] = ulValue;
                                    }
                                }
                                break;
                            case SectionType.Baudrates:
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_DSW_BAUDRATES))
                                {
                                    // The list length is the number of values after '=', capped at
                                    // BaudrateTableSize, and the loop reads at most that many
                                    // values.
                                    MyWriteBlockStruct.uchNumberOfDSWBaudrates = (byte)(iTokenCount - 2);
                                    if (MyWriteBlockStruct.uchNumberOfDSWBaudrates > BaudrateTableSize)
                                    {
                                        //Limit maximum number of possible baudrates.
                                        MyWriteBlockStruct.uchNumberOfDSWBaudrates = BaudrateTableSize;
                                    }
                                    for (iAreaIndex = 2; ((iAreaIndex < iTokenCount) && (iAreaIndex < BaudrateTableSize + 2)); iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()));
                                        // Every listed rate must pass CBaudrate.IsValidBaudrate;
                                        // the first invalid one ends Parse with
                                        // ERROR_WriteBlock_Invalid_Baudrate.
                                        if (CBaudrate.IsValidBaudrate(ulValue))
                                        {
                                            MyWriteBlockStruct.ulDSWBaudrate[iAreaIndex - 2] = ulValue;
                                        }
                                        else
                                        {
                                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate);
                                            return ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate;
                                        }
                                    }
                                }
                                // The MSW and DST lists follow the same rules as the DSW list.
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_MSW_BAUDRATES))
                                {
                                    MyWriteBlockStruct.uchNumberOfMSWBaudrates = (byte)(iTokenCount - 2);
                                    if (MyWriteBlockStruct.uchNumberOfMSWBaudrates > BaudrateTableSize)
                                    {
                                        //Limit maximum number of possible baudrates.
                                        MyWriteBlockStruct.uchNumberOfMSWBaudrates = BaudrateTableSize;
                                    }
                                    for (iAreaIndex = 2; ((iAreaIndex < iTokenCount) && (iAreaIndex < BaudrateTableSize + 2)); iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()));
                                        if (CBaudrate.IsValidBaudrate(ulValue))
                                        {
                                            MyWriteBlockStruct.ulMSWBaudrate[iAreaIndex - 2] = ulValue;
                                        }
                                        else
                                        {
                                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate);
                                            return ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate;
                                        }
                                    }
                                }
                                if (pTokens[0].SequenceEqualIgnoreCase(uc_KEY_DST_BAUDRATES))
                                {
                                    MyWriteBlockStruct.uchNumberOfDSTBaudrates = (byte)(iTokenCount - 2);
                                    if (MyWriteBlockStruct.uchNumberOfDSTBaudrates > BaudrateTableSize)
                                    {
                                        //Limit maximum number of possible baudrates.
                                        MyWriteBlockStruct.uchNumberOfDSTBaudrates = BaudrateTableSize;
                                    }
                                    for (iAreaIndex = 2; ((iAreaIndex < iTokenCount) && (iAreaIndex < BaudrateTableSize + 2)); iAreaIndex++)
                                    {
                                        ulValue = uint.Parse(new string(pTokens[iAreaIndex].Select(x => (char)x).ToArray()));
                                        if (CBaudrate.IsValidBaudrate(ulValue))
                                        {
                                            MyWriteBlockStruct.ulDSTBaudrate[iAreaIndex - 2] = ulValue;
                                        }
                                        else
                                        {
                                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate);
                                            return ApciDef.ReturnCode.ERROR_WriteBlock_Invalid_Baudrate;
                                        }
                                    }
                                }
                                break;
                            default:
                                //Nothing to do.
                                break;
                        }
                    }
                    else
                    {
                        string actualString = s;
                        // The comparison uses the current culture with case ignored; only the
                        // object of the current MSW or CSW section is marked.
                        if (actualString.Equals(COMPRESSED_TAG, StringComparison.CurrentCultureIgnoreCase))
                        {
                            switch (iSequenceCode)
                            {
                                case SectionType.Msw:
                                    MySoftware.SetCompressed(true);
                                    break;
                                case SectionType.Csw:
                                    MyCSW.SetCompressed(true);
                                    break;
                            }
                        }
                    }
                }
                iTokenCount = 0;
                currentPosition = lineBreakPosition + 1;
                lineBreakPosition = Array.IndexOf(pMyBlock, (byte)'\n', currentPosition);
            }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_InternalError);
                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
            }

            // Bytes after the last line feed that begin a hex record mean the final record lacked
            // its line ending and was never parsed, so the package is rejected.
            if (currentPosition < pMyBlock.Length && pMyBlock[currentPosition] == ':')
            {
                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_Bad_EOF);
                return ApciDef.ReturnCode.ERROR_WriteBlock_Bad_EOF;
            }

            // Packages with CSW sections must enable sync erase; in the background run each CSW is
            // erased through PartialErase, and no separate erase wait follows it.
            if (MyCSWList != null && MyCSWList.Any() && !MyWriteBlockStruct.bFLASHSyncErase)
            {
                m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_CSW_And_No_SyncErase);
                return ApciDef.ReturnCode.ERROR_WriteBlock_CSW_And_No_SyncErase;
            }

            if (MyCSWList != null)
            {
                // The MSW range stays 0..0 when there is no MSW, so then only a CSW bound of 0
                // counts as overlapping it. ulMinLowerLimit starting at uint.MaxValue marks that
                // no CSW has been seen yet.
                uint ulLoLimitMSW = 0, ulHiLimitMSW = 0, ulMinLowerLimit = uint.MaxValue, ulMaxHigherLimit = 0;
                if (MySoftware != null)
                {
                    MySoftware.GetLimits(out ulLoLimitMSW, out ulHiLimitMSW);
                    if (MySoftware.IsCompressed())
                    {
                        // Compressed limits are shifted down by COMPRESSION_OFFSET before
                        // comparison, both for the MSW here and for each CSW below.
                        ulLoLimitMSW -= COMPRESSION_OFFSET;
                        ulHiLimitMSW -= COMPRESSION_OFFSET;
                    }
                }

                uint iFirstLoLim = 0;
                uint iFirstHiLim = 0;
                foreach (Software cSw in MyCSWList)
                {
                    cSw.GetLimits(out iFirstLoLim, out iFirstHiLim);
                    if (cSw.IsCompressed())
                    {
                        iFirstLoLim -= COMPRESSION_OFFSET;
                        iFirstHiLim -= COMPRESSION_OFFSET;
                    }
                    // A CSW whose low or high limit lies inside the MSW range, or whose range
                    // encloses it, fails with ERROR_WriteBlock_SW_Overlapping.
                    if ((iFirstLoLim >= ulLoLimitMSW && iFirstLoLim <= ulHiLimitMSW) ||
                        (iFirstHiLim >= ulLoLimitMSW && iFirstHiLim <= ulHiLimitMSW) ||
                        (iFirstLoLim < ulLoLimitMSW && iFirstHiLim > ulHiLimitMSW))
                    {
                        m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_SW_Overlapping);
                        return ApciDef.ReturnCode.ERROR_WriteBlock_SW_Overlapping;
                    }
                    // From the second CSW on, in id order, the low limit must be above the
                    // previous CSW's low limit, else ERROR_WriteBlock_SW_Order. For example, ids 1
                    // and 2 starting at 0x20000 and 0x10000 fail here.
                    if (iFirstLoLim <= ulMinLowerLimit)
                    {
                        if (ulMinLowerLimit < uint.MaxValue)
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_SW_Order);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_SW_Order;
                        }
                    }
                    // It must also start above the previous CSW's high limit. For example, CSW 1
                    // at 0x10000..0x1FFFF and CSW 2 starting at 0x18000 pass the order check but
                    // fail with ERROR_WriteBlock_CSW_Overlapping.
                    if (iFirstLoLim <= ulMaxHigherLimit)
                    {
                        if (ulMinLowerLimit < uint.MaxValue)
                        {
                            m_progress.EndFail(ApciDef.ReturnCode.ERROR_WriteBlock_CSW_Overlapping);
                            return ApciDef.ReturnCode.ERROR_WriteBlock_CSW_Overlapping;
                        }
                    }
                    // Each CSW is compared only with the one before it in id order.
                    ulMinLowerLimit = iFirstLoLim;
                    ulMaxHigherLimit = iFirstHiLim;
                }
            }
            // The tracker checks the planned sequence of work built up from the sections; an error
            // here ends Parse before anything is sent.
            uchRet = m_progress.ValidateSequence();
            if (uchRet != ApciDef.ReturnCode.NOERROR)
            {
                m_progress.EndFail(uchRet);
                return uchRet;
            }

            // If the port cannot run the station limit, the limit drops to the highest of 57600,
            // 38400, 19200 and 14400 that is not above it and that the port supports, else to
            // 9600. For example, a 115200 limit on a port supporting 38400 but not 57600 becomes
            // 38400.
            if (!MyPort.IsBaudRateSupported(ulStationMaxBaudRate))
            {
                if (ulStationMaxBaudRate >= 57600 && MyPort.IsBaudRateSupported(57600))
                {
                    ulStationMaxBaudRate = 57600;
                }
                else if (ulStationMaxBaudRate >= 38400 && MyPort.IsBaudRateSupported(38400))
                {
                    ulStationMaxBaudRate = 38400;
                }
                else if (ulStationMaxBaudRate >= 19200 && MyPort.IsBaudRateSupported(19200))
                {
                    ulStationMaxBaudRate = 19200;
                }
                else if (ulStationMaxBaudRate >= 14400 && MyPort.IsBaudRateSupported(14400))
                {
                    ulStationMaxBaudRate = 14400;
                }
                else
                {
                    ulStationMaxBaudRate = 9600;
                }
            }

            // The run is started without being awaited; its result reaches the caller only through
            // m_progress and WriteblockThreadRet.
            Task.Run(() => WriteblockThreadExFinally(this));

            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Logs in for flash writing with the flash reprogramming password bytes, passing 5 in the
        /// argument that WriteDatasetsEx fills with a Request_Type; LogOutOfFLASHWrite logs out
        /// with the same 5.
        /// </summary>
        private ApciDef.ReturnCode LoginForFLASHWrite()
        {
            return MyLogin.LoginECU(MyWriteBlockStruct.uchMID, 5, 0, MyWriteBlockStruct.uchFLASHReprogramPWH, MyWriteBlockStruct.uchFLASHReprogramPWL, MyComStruct);
        }

        /// <summary>
        /// Sends every loader message in turn and waits for the unit to acknowledge each with
        /// AID_DATA. There are two retry levels: the inner loop resends while there is no response
        /// or the response is ignored, up to numberOfRetries times, and the outer loop repeats that
        /// after a NAK or an ignored response, also up to numberOfRetries times. Any other error is
        /// returned at once.
        /// </summary>
        private ApciDef.ReturnCode WriteDownLoader()
        {
            ApciDef.ReturnCode uchRet;
            byte uchSent;
            J1587ReceiveMessage pRecMess = null;
            J1587SendMessage pSendMess;
            bool bOperationSuccess;

            // Replies are filtered to the unit's MID and to the AID_DATA and AID_NAK AIDs; the
            // switch on byte 4 of the reply tells which one came back.
            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_DATA, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);

            while (MyDownloader.GetNextMessage(out pSendMess))
            {
                bOperationSuccess = false;
                // uchSent is the budget for NAK and ignored outcomes of this message, and reaching
                // 0 ends with ERROR_J1587_RESPONSE_IGNORED. With 3 retries, one message may be
                // sent up to 9 times.
                uchSent = MyComStruct.numberOfRetries;
                while (!bOperationSuccess && uchSent > 0)
                {
                    uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
                    // The inner loop resends only on no response or an ignored response; a NAK or
                    // an acknowledgement leaves it at once, to be judged by the switch.
                    for (byte iRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED) && iRetry > 0); iRetry--)
                    {
                        MailboxFilter[] MFilter = new MailboxFilter[2] { CondChecksumMFilter, ErrorMFilter };
                        uchRet = MyPort.SendReceive(pSendMess, MyComStruct.sendTimeout, MFilter, 2, MyComStruct.receiveTimeout,
                            out pRecMess);
                        if (m_progress.IsActive())
                        {
                            m_progress.MessageSent(pSendMess.MessageData[4], pSendMess.MessageData[6], pSendMess.MessageData[7], pSendMess.MessageData[8], iRetry < MyComStruct.numberOfRetries);
                        }
                    }

                    switch (uchRet)
                    {
                        case ApciDef.ReturnCode.NOERROR:
                            switch (pRecMess.Message[4])
                            {
                                case (byte)ApciDef.Swdl.AID.AID_DATA:
                                    // Acknowledged data counts as the message's byte 3 minus 4;
                                    // for example, a byte 3 of 20 adds 16 to both the programmed
                                    // total and the progress work done.
                                    ulNumberOfDataProgrammed += (uint)(pSendMess.MessageData[3] - 4);
                                    if (m_progress.IsActive())
                                    {
                                        m_progress.IncrementWorkDone(pSendMess.MessageData[3] - 4u);
                                    }
                                    bOperationSuccess = true;
                                    break;
                                case (byte)ApciDef.Swdl.AID.AID_NAK:
                                    // A NAK spends one unit of uchSent, and the message is sent
                                    // again through a fresh inner loop.
                                    uchSent--;
                                    break;
                                default:
                                    // A reply with any other AID is logged with its AID and stops
                                    // the write.
                                    MyLog.InsertUnexpectedError("M8004 C0001", pRecMess.Message[4]);
                                    return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        case ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED:
                            uchSent--;
                            break;
                        default:
                            // Any other transport error, including no response after all inner
                            // retries, ends the loader write with that error.
                            return uchRet;
                    }
                }

                if (uchSent == 0)
                {
                    return ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED;
                }
            }

            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Sends AID_DWNLD_RDY with the low 16 bits of MyDownloader's low and high limits and waits
        /// for AID_OK with status OK. The wait uses ulFLASHChecksumCalculationDelay as the receive
        /// timeout, and the send is repeated on no response, an ignored response or a NAK, up to
        /// numberOfRetries times.
        /// </summary>
        private ApciDef.ReturnCode SendDownloadComplete()
        {
            J1587ReceiveMessage pRecMess = new J1587ReceiveMessage();
            J1587SendMessage pSendMess;
            ApciDef.ReturnCode uchRet;
            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_OK, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);

            uint ulLowLimit, ulHighLimit;
            MyDownloader.GetLimits(out ulLowLimit, out ulHighLimit);
            // Limits go high byte first; for example, a low limit of 0x12345 is sent as 0x23,
            // 0x45, since bits above 15 are dropped.
            pSendMess = new J1587SendMessage(new byte[]
            {
                    0xAC, 0xFE, MyWriteBlockStruct.uchMID, 5, (byte)ApciDef.Swdl.AID.AID_DWNLD_RDY,
                    (byte)((ulLowLimit & 0x0000FF00) >> 8), (byte)(ulLowLimit & 0x000000FF),
                    (byte)((ulHighLimit & 0x0000FF00) >> 8), (byte)(ulHighLimit & 0x000000FF)
            }, 1);
            uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
            // A NAK reply also triggers a resend here. The NAK test is reached only after a first
            // SendReceive, because the initial status already satisfies the condition before it.
            for (byte iRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED || (uchRet == ApciDef.ReturnCode.NOERROR && pRecMess.Message[4] == (byte)ApciDef.Swdl.AID.AID_NAK)) && iRetry > 0);
                iRetry--)
            {
                if (m_progress.IsActive())
                {
                    // The tracker is refreshed before every send and is also told of the retry on
                    // every pass after the first.
                    m_progress.UpdateWorkDone();
                    if (iRetry < MyComStruct.numberOfRetries)
                    {
                        m_progress.Retry();
                    }
                }
                MailboxFilter[] MFilter = new MailboxFilter[2] { CondChecksumMFilter, ErrorMFilter };
                uchRet = MyPort.SendReceive(pSendMess,
                    MyComStruct.sendTimeout,
                    MFilter, 2,
                    MyWriteBlockStruct.ulFLASHChecksumCalculationDelay, out pRecMess);
                if (m_progress.IsActive())
                {
                    m_progress.MessageSent(pSendMess.MessageData[4], iRetry < MyComStruct.numberOfRetries);
                }
            }

            // A final NAK gives ERROR_ECU_NAK, an AID_OK with any status other than ECU_STATUS_OK
            // gives ERROR_WriteBlock_Bad_ECU, and a transport error is returned unchanged.
            if (uchRet == ApciDef.ReturnCode.NOERROR)
            {
                switch (pRecMess.Message[4])
                {
                    case (byte)ApciDef.Swdl.AID.AID_OK:
                        if (pRecMess.Message[5] == ECU_STATUS_OK)
                        {
                            return ApciDef.ReturnCode.NOERROR;
                        }
                        return ApciDef.ReturnCode.ERROR_WriteBlock_Bad_ECU;
                    case (byte)ApciDef.Swdl.AID.AID_NAK:
                        return ApciDef.ReturnCode.ERROR_ECU_NAK;
                    default:
                        MyLog.InsertUnexpectedError("M8005 C0001", pRecMess.Message[4]);
                        return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                }
            }
            return uchRet;
        }

        /// <summary>
        /// Sends every message of an MSW or CSW image and counts the acknowledged data. The retry
        /// structure matches WriteDownLoader with two differences: while the tracker has a time
        /// step active, resends can be bounded by the remaining time instead of a count, and an
        /// AID_OK reply ends the write with an error chosen from its status byte.
        /// </summary>
        private ApciDef.ReturnCode WriteSoftware(Software pSoftware)
        {
            bool bOperationSuccess;
            ApciDef.ReturnCode uchRet;
            byte uchSent;
            J1587SendMessage pSendMess;
            J1587ReceiveMessage pRecMess = null;
            // bWriteStart marks that no message of this image has been acknowledged yet. The first
            // acknowledgement advances the tracker's step unless sync erase is on, in which case
            // the caller advanced it before calling.
            bool bWriteStart = true;
            uint iRetryCounter;

            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null, ProcessingMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_DATA, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_OK, 9999);
            ProcessingMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);
            while (pSoftware.GetNextMessage(out pSendMess))
            {
                bOperationSuccess = false;
                uchSent = MyComStruct.numberOfRetries;
                // Counts sends of the current message across all retries, so only the very first
                // send is reported as not a retry.
                iRetryCounter = 0u;
                while (!bOperationSuccess && uchSent > 0)
                {
                    uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
                    // The loop has no step clause; iRetry changes inside the body. In
                    // remaining-work mode it is set to 0 only when the tracker reports no
                    // remaining work, so resends continue until that time runs out; otherwise it
                    // counts down, and the tracker is told of a retry once remaining work reaches
                    // 0.
                    for (byte iRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED) && iRetry > 0);)
                    {
                        if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                        {
                            // The tracker is refreshed before each send only while a time step is
                            // active.
                            m_progress.UpdateWorkDone();
                            if (m_progress.UseRemainingWork())
                            {
                                if (m_progress.GetRemainingWork() == 0)
                                {
                                    iRetry = 0;
                                }
                            }
                            else
                            {
                                iRetry--;
                                if (m_progress.GetRemainingWork() == 0)
                                {
                                    m_progress.Retry();
                                }
                            }
                        }
                        else
                        {
                            iRetry--;
                        }
                        MailboxFilter[] MFilter = new MailboxFilter[3] { CondChecksumMFilter, ErrorMFilter, ProcessingMFilter };
                        uchRet = MyPort.SendReceive(pSendMess, MyComStruct.sendTimeout, MFilter, 3, MyComStruct.receiveTimeout, out pRecMess);
                        if (m_progress.IsActive())
                        {
                            m_progress.MessageSent(pSendMess.MessageData[4], pSendMess.MessageData[5], pSendMess.MessageData[6], pSendMess.MessageData[7], (iRetryCounter++) != 0);
                            m_progress.UpdateWorkDone();
                        }
                    }
                    switch (uchRet)
                    {
                        case ApciDef.ReturnCode.NOERROR:
                            switch (pRecMess.Message[4])
                            {
                                case (byte)ApciDef.Swdl.AID.AID_DATA:
                                    if (m_progress.IsActive() && bWriteStart)
                                    {
                                        if (!MyWriteBlockStruct.bFLASHSyncErase)
                                        {
                                            m_progress.MoveToNextStep();
                                        }
                                        bWriteStart = false;
                                    }
                                    // Acknowledged data is byte 3 minus 4 when byte 4 is 0x4F and
                                    // byte 3 minus 3 otherwise; for a byte 3 of 20 that is 16 or
                                    // 17.
                                    if (pSendMess.MessageData[4] == 0x4F)
                                    {
                                        ulNumberOfDataProgrammed += (uint)(pSendMess.MessageData[3] - 4);
                                        if (m_progress.IsActive())
                                        {
                                            m_progress.IncrementWorkDone(pSendMess.MessageData[3] - 4u);
                                        }
                                    }
                                    else
                                    {
                                        ulNumberOfDataProgrammed += (uint)(pSendMess.MessageData[3] - 3);
                                        if (m_progress.IsActive())
                                        {
                                            m_progress.IncrementWorkDone(pSendMess.MessageData[3] - 3u);
                                        }
                                    }
                                    bOperationSuccess = true;
                                    break;
                                case (byte)ApciDef.Swdl.AID.AID_NAK:
                                    // A NAK follows the same rule as the inner loop: in
                                    // remaining-work mode it ends the message only when remaining
                                    // work is 0, otherwise it spends one unit of uchSent.
                                    if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                                    {
                                        m_progress.UpdateWorkDone();
                                        if (m_progress.UseRemainingWork())
                                        {
                                            if (m_progress.GetRemainingWork() == 0)
                                            {
                                                uchSent = 0;
                                            }
                                        }
                                        else
                                        {
                                            uchSent--;
                                            if (m_progress.GetRemainingWork() == 0)
                                            {
                                                m_progress.Retry();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        uchSent--;
                                    }
                                    break;
                                // An AID_OK reply during writing means the unit stopped:
                                // ECU_STATUS_CHECKSUM_ERROR maps to ERROR_WriteBlock_Csum,
                                // ECU_STATUS_OUT_OF_RANGE to ERROR_WriteBlock_Out_Of_Range, and
                                // anything else to ERROR_WriteBlock_ECU_Internal_Error.
                                case (byte)ApciDef.Swdl.AID.AID_OK:
                                    if (pRecMess.Message[5] == ECU_STATUS_CHECKSUM_ERROR)
                                    {
                                        return ApciDef.ReturnCode.ERROR_WriteBlock_Csum;
                                    }
                                    else if (pRecMess.Message[5] == ECU_STATUS_OUT_OF_RANGE)
                                    {
                                        return ApciDef.ReturnCode.ERROR_WriteBlock_Out_Of_Range;
                                    }
                                    return ApciDef.ReturnCode.ERROR_WriteBlock_ECU_Internal_Error;
                                default:
                                    MyLog.InsertUnexpectedError("M8006 C0001", pRecMess.Message[4]);
                                    return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                            }
                            break;
                        case ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED:
                            uchSent--;
                            break;
                        default:
                            return uchRet;
                    }
                }

                if (uchSent == 0)
                {
                    return ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED;
                }
            }
            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Logs out of flash mode, repeating while the unit gives no response or an ignored
        /// response. With a time step active the count is not decremented, and the loop ends when
        /// the tracker reports no remaining work; otherwise it stops after numberOfRetries
        /// attempts. The last result is returned.
        /// </summary>
        private ApciDef.ReturnCode LogOutOfFLASHWrite()
        {
            ApciDef.ReturnCode uchRet = ApciDef.ReturnCode.ERROR_ECU_NO_RESPONSE;
            byte uchRetry = MyComStruct.numberOfRetries;
            while ((uchRet == ApciDef.ReturnCode.ERROR_ECU_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_ECU_RESPONSE_IGNORED) && uchRetry > 0)
            {
                uchRet = MyLogin.LogoutECU(MyWriteBlockStruct.uchMID, 5, MyComStruct);
                if (m_progress.IsActive())
                {
                    m_progress.UpdateWorkDone();
                }
                if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                {
                    if (m_progress.GetRemainingWork() == 0)
                    {
                        uchRetry = 0;
                    }
                }
                else
                {
                    uchRetry--;
                }
            }
            return uchRet;
        }

        /// <summary>
        /// Logs in to the unit's EEPROM with the master password bytes, passing 1 in the request
        /// argument; the dataset logout in the run passes 0x03.
        /// </summary>
        private ApciDef.ReturnCode LoginMasterEEPROM()
        {
            return MyLogin.LoginECU(MyWriteBlockStruct.uchMID, 1, 0, MyWriteBlockStruct.uchEEPROMMasterPWH, MyWriteBlockStruct.uchEEPROMMasterPWL, MyComStruct);
        }

        /// <summary>
        /// For each area, asks the unit for the password stored at the area's password address and
        /// keeps the returned high and low bytes in the area tables, where WriteDatasetsEx reads
        /// them for the area login. Resends follow the same time-limited or counted scheme as
        /// LogOutOfFLASHWrite, and NAKs that use up the budget end with ERROR_ECU_NAK.
        /// </summary>
        private ApciDef.ReturnCode ReadAreaPasswords()
        {
            ApciDef.ReturnCode uchRet;
            J1587SendMessage pSendMess;
            bool bOperationSuccess;
            byte uchSent;
            J1587ReceiveMessage pRecMess = null;
            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_AREAPW, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);

            // Bytes 6 and 7 are placeholders, replaced for each area below; one message object
            // serves all areas.
            pSendMess = new J1587SendMessage(new byte[]
            {
                    0xAC, 0xFE,
                    MyWriteBlockStruct.uchMID, 0x04, (byte)ApciDef.Swdl.AID.AID_REQAREAPW, 0x02, 0x00, 0x00
            }, 1);

            for (int i = 0; i < MyWriteBlockStruct.uchNumberOfAreas; i++)
            {
                // The address is sent high byte first, low 16 bits only; for example, 0x01A0
                // becomes 0x01, 0xA0.
                pSendMess.MessageData[6] = (byte)((MyWriteBlockStruct.ulAreaRWPWAdress[i] & 0x0000FF00) >> 8);
                pSendMess.MessageData[7] = (byte)(MyWriteBlockStruct.ulAreaRWPWAdress[i] & 0x000000FF);
                bOperationSuccess = false;
                uchSent = MyComStruct.numberOfRetries;
                uint iRetryCounter = 0;
                while (!bOperationSuccess && uchSent > 0)
                {
                    uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
                    for (byte iRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED) && iRetry > 0);)
                    {
                        MailboxFilter[] MFilter = new MailboxFilter[] { CondChecksumMFilter, ErrorMFilter };
                        uchRet = MyPort.SendReceive(pSendMess, MyComStruct.sendTimeout, MFilter, 2, MyComStruct.receiveTimeout, out pRecMess);
                        if (m_progress.IsActive())
                        {
                            m_progress.MessageSent(pSendMess.MessageData[4], (iRetryCounter++) != 0);
                            m_progress.UpdateWorkDone();
                        }
                        if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                        {
                            if (m_progress.GetRemainingWork() == 0)
                            {
                                iRetry = 0;
                            }
                        }
                        else
                        {
                            iRetry--;
                        }
                    }

                    if (uchRet == ApciDef.ReturnCode.NOERROR)
                    {
                        switch (pRecMess.Message[4])
                        {
                            case (byte)ApciDef.Swdl.AID.AID_NAK:    //ECU can not answer to AreaPW message.
                                if (m_progress.IsActive())
                                {
                                    m_progress.UpdateWorkDone();
                                }
                                if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                                {
                                    if (m_progress.GetRemainingWork() == 0)
                                    {
                                        uchSent = 0;
                                    }
                                }
                                else
                                {
                                    uchSent--;
                                }
                                break;
                            case (byte)ApciDef.Swdl.AID.AID_AREAPW:
                                // Bytes 5 and 6 of the reply are the password high and low bytes,
                                // kept at the same index as the area.
                                MyWriteBlockStruct.uchAreaPWH[i] = pRecMess.Message[5];
                                MyWriteBlockStruct.uchAreaPWL[i] = pRecMess.Message[6];
                                bOperationSuccess = true;
                                break;
                            default:
                                MyLog.InsertUnexpectedError("M8009 C0001", pRecMess.Message[4]);
                                return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                        }
                    }
                    else
                    {
                        // Any transport error, including an ignored response left after the
                        // retries, ends the method at once.
                        return uchRet;
                    }
                }

                if (uchSent == 0)
                {
                    return ApciDef.ReturnCode.ERROR_ECU_NAK;
                }
            }
            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Writes each area that has dataset data. It logs in with the area's id, the password read
        /// earlier and the fingerprint structures, switches to the chosen DST baud rate if the bus
        /// is not already at it, then sends the area's messages with the same two-level retries as
        /// WriteDownLoader. Areas without data are skipped without a login.
        /// </summary>
        private ApciDef.ReturnCode WriteDatasetsEx(CBaudrate baudrate)
        {
            ApciDef.ReturnCode uchRet;
            byte uchRetry;
            byte uchSent;
            ApciDef.Fingerprint fpWithECU = new ApciDef.Fingerprint();
            J1587SendMessage pSendMess;
            bool bOperationSuccess;
            J1587ReceiveMessage pRecMess = new J1587ReceiveMessage();

            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_DATA, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);

            for (int uchArea = 0; uchArea < MyWriteBlockStruct.uchNumberOfAreas; uchArea++)
            {
                if (MyDataset.IsThereAnyDataForArea(MyWriteBlockStruct.uchAreaId[uchArea]))
                {
                    // The area login carries the area id and the password bytes read by
                    // ReadAreaPasswords at the same index, plus the input fingerprint and a fresh
                    // fingerprint structure.
                    uchRet = MyLogin.LoginECU(MyWriteBlockStruct.uchMID,
                        (byte)ApciDef.Swdl.Request_Type.REQAREAACCESS,
                        MyWriteBlockStruct.uchAreaId[uchArea],
                        MyWriteBlockStruct.uchAreaPWH[uchArea],
                        MyWriteBlockStruct.uchAreaPWL[uchArea],
                        MyComStruct, MyInFingerPrintStruct, fpWithECU);
                    if (uchRet != ApciDef.ReturnCode.NOERROR)
                    {
                        return uchRet;
                    }
                    
                    // The rate check follows the area login, so it is made again for each area
                    // whose data is written.
                    if (MyWriteBlockStruct.ulChosenDSTBaudRate != CBaudrate.GetCurrentBaudrate())
                    {
                        uchRet = baudrate.Set(MyWriteBlockStruct.ulChosenDSTBaudRate);
                        if (uchRet != ApciDef.ReturnCode.NOERROR)
                        {
                            return uchRet;
                        }
                    }

                    // Messages are fetched per area id, so each area's data is sent under that
                    // area's own login.
                    while (MyDataset.GetNextMessage(MyWriteBlockStruct.uchAreaId[uchArea], out pSendMess))
                    {
                        bOperationSuccess = false;
                        uchSent = MyComStruct.numberOfRetries;
                        uint iRetryCounter = 0;
                        while (!bOperationSuccess && uchSent > 0)
                        {
                            uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
                            for (uchRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED) && uchRetry > 0); uchRetry--)
                            {
                                MailboxFilter[] MFilter = new MailboxFilter[2] { CondChecksumMFilter, ErrorMFilter };
                                uchRet = MyPort.SendReceive(pSendMess, MyComStruct.sendTimeout,
                                    MFilter, 2, MyComStruct.receiveTimeout, out pRecMess);
                                if (m_progress.IsActive())
                                {
                                    m_progress.MessageSent(pSendMess.MessageData[4],
                                        pSendMess.MessageData[6],
                                        pSendMess.MessageData[7],
                                        pSendMess.MessageData[8],
                                        (iRetryCounter++) != 0);
                                }
                            }

                            switch (uchRet)
                            {
                                case ApciDef.ReturnCode.NOERROR:
                                    switch (pRecMess.Message[4])
                                    {
                                        case (byte)ApciDef.Swdl.AID.AID_DATA:
                                            // Counted like loader data: byte 3 minus 4 per
                                            // acknowledged message.
                                            ulNumberOfDataProgrammed += (uint)(pSendMess.MessageData[3] - 4);
                                            if (m_progress.IsActive())
                                            {
                                                m_progress.IncrementWorkDone(pSendMess.MessageData[3] - 4u);
                                            }
                                            bOperationSuccess = true;
                                            break;
                                        case (byte)ApciDef.Swdl.AID.AID_NAK:
                                            uchSent--;
                                            break;
                                        default:
                                            MyLog.InsertUnexpectedError("M8010 C0001", pRecMess.Message[4]);
                                            return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                                    }
                                    break;
                                case ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED:
                                    uchSent--;
                                    break;
                                default:
                                    return uchRet;
                            }
                        }

                        if (uchSent == 0)
                        {
                            return ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED;
                        }
                    }
                }
            }
            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Asks the unit to erase the address range of pSoftware, either as a plain erase request
        /// or, with sync erase on, as a sync erase whose reply is awaited for the erase delay. When
        /// the image has no range it returns NOERROR without sending. Otherwise it maps the reply
        /// AID to a result: AID_DATA is success, AID_NAK a rejection, and AID_OK an out-of-range or
        /// internal error.
        /// </summary>
        private ApciDef.ReturnCode PartialErase(Software pSoftware, bool bIsSwCompressed)
        {
            J1587SendMessage pSendMess;
            ApciDef.ReturnCode uchRet;
            J1587ReceiveMessage pRecMess = new J1587ReceiveMessage();
            uint ulLoLimit, ulHiLimit, ulLength;
            // uchRetries goes to SendReceive in the argument that other calls fill with the number
            // of filters: 2 normally, 3 in sync-erase mode.
            byte uchRetries = 2;
            MailboxFilter CondChecksumMFilter = null, ErrorMFilter = null, ProcessingMFilter = null;
            CondChecksumMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_DATA, 9999);
            ErrorMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_NAK, 9999);
            ProcessingMFilter = new MailboxFilter(MyWriteBlockStruct.uchMID, 0xFE, 0xAC, (byte)ApciDef.Swdl.AID.AID_OK, 9999);

            pSoftware.GetLimits(out ulLoLimit, out ulHiLimit);
            if (ulLoLimit > ulHiLimit)
            {
                //Nothing to do with this software, return NOERROR.
                return ApciDef.ReturnCode.NOERROR;
            }
            // Start and length are sent as 24-bit values, high byte first. For example, limits
            // 0x010000..0x01FFFF give a length of 0x10000, sent as 0x01, 0x00, 0x00; bits above 23
            // are dropped.
            ulLength = ulHiLimit - ulLoLimit + 1;
            pSendMess = new J1587SendMessage(new byte[]
            {
                0xAC, 0xFE, MyWriteBlockStruct.uchMID, 8, (byte)ApciDef.Swdl.Request_Type.REQ_ERASE,
                (byte)((ulLoLimit & 0x00FF0000) >> 16), (byte)((ulLoLimit & 0x0000FF00) >> 8), (byte)(ulLoLimit & 0x000000FF),
                (byte)((ulLength & 0x00FF0000) >> 16), (byte)((ulLength & 0x0000FF00) >> 8), (byte)(ulLength & 0x000000FF),
                0x00
            }, 1);
            // Without sync erase the plain receive timeout applies. With it, the timeout grows by
            // ulFLASHEraseDelay so the reply can arrive after the erase, the request byte becomes
            // REQ_SYNC_ERASE, and byte 11 flags a compressed image.
            uint ulChosenTimeout = MyComStruct.receiveTimeout;
            if (MyWriteBlockStruct.bFLASHSyncErase)
            {
                uchRetries = 3;
                ulChosenTimeout += MyWriteBlockStruct.ulFLASHEraseDelay;
                pSendMess.MessageData[4] = (byte)ApciDef.Swdl.Request_Type.REQ_SYNC_ERASE;
                if (bIsSwCompressed)
                {
                    pSendMess.MessageData[11] = 0x01;
                }
                else
                {
                    pSendMess.MessageData[11] = 0x00;
                }
            }
            uchRet = ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE;
            for (byte iRetry = MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_J1587_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_J1587_RESPONSE_IGNORED) && iRetry > 0); iRetry--)
            {
                // With a time step active, a sync erase reports every resend as a retry, while a
                // plain erase reports one only when the tracker has no remaining work.
                if (m_progress.IsActive() && m_progress.IsTimeStepActive())
                {
                    m_progress.UpdateWorkDone();
                    if (MyWriteBlockStruct.bFLASHSyncErase)
                    {
                        if (iRetry < MyComStruct.numberOfRetries)
                        {
                            m_progress.Retry();
                        }
                    }
                    else
                    {
                        if (m_progress.GetRemainingWork() == 0)
                        {
                            m_progress.Retry();
                        }
                    }
                }
                MailboxFilter[] MFilter = new MailboxFilter[3] { CondChecksumMFilter, ErrorMFilter, ProcessingMFilter };
                uchRet = MyPort.SendReceive(pSendMess, MyComStruct.sendTimeout,
                    MFilter, uchRetries, ulChosenTimeout, out pRecMess);
                if (m_progress.IsActive())
                {
                    m_progress.MessageSent(pSendMess.MessageData[4], iRetry < MyComStruct.numberOfRetries);
                    m_progress.UpdateWorkDone();
                }
            }

            if (uchRet == ApciDef.ReturnCode.NOERROR)
            {
                switch (pRecMess.Message[4])
                {
                    case (byte)ApciDef.Swdl.AID.AID_DATA:
                        return ApciDef.ReturnCode.NOERROR;
                    case (byte)ApciDef.Swdl.AID.AID_NAK:
                        return ApciDef.ReturnCode.ERROR_WriteBlock_Erase_Rejected;
                    case (byte)ApciDef.Swdl.AID.AID_OK:
                        if (pRecMess.Message[5] == ECU_STATUS_OUT_OF_RANGE)
                        {
                            return ApciDef.ReturnCode.ERROR_WriteBlock_Out_Of_Range;
                        }
                        return ApciDef.ReturnCode.ERROR_WriteBlock_ECU_Internal_Error;
                    default:
                        MyLog.InsertUnexpectedError("M8011 C0001", pRecMess.Message[4]);
                        return ApciDef.ReturnCode.ERROR_WriteBlock_InternalError;
                }
            }
            else
            {
                return uchRet;
            }
        }

        /// <summary>
        /// Records a background failure both as the run result that GetProgressEx returns and in
        /// the tracker; every failing step of the run calls this and then returns.
        /// </summary>
        private void WriteBlockFailure(ApciDef.ReturnCode uchRet)
        {
            WriteblockThreadRet = uchRet;
            m_progress.EndFail(uchRet);
        }

        /// <summary>
        /// Entry point of the background task. The finally block runs however WriteblockThreadEx
        /// ends, restoring the default baud rate and calling the tracker's end check.
        /// </summary>
        private void WriteblockThreadExFinally(WriteBlock WriteBlockObject)
        {
            try
            {
                WriteblockThreadEx(WriteBlockObject);
            }
            finally
            {
                WriteBlockObject.baudrate.ResetToDefault();
                WriteBlockObject.m_progress.CheckThatProgressEndedSuccessfully();
            }
        }

        /// <summary>
        /// Runs the whole programming sequence on WriteBlockObject, the instance that started it.
        /// The flash phase (login, loader, MSW, CSWs, logout) runs only when there is a loader and
        /// at least one MSW or CSW; the dataset phase runs whenever a Dataset exists. Each step
        /// either succeeds and advances the tracker or calls WriteBlockFailure and returns, so all
        /// later steps are skipped.
        /// </summary>
        private void WriteblockThreadEx(WriteBlock WriteBlockObject)
        {
            WriteBlockObject.m_progress.IncrementWorkDone(1);

            // Picks the MSW, DSW and DST rates from the parsed tables and the station limit,
            // before the tracker is initialised with the struct that now holds them.
            WriteBlockObject.ChooseValidBaudrates();
            WriteBlockObject.m_progress.Initialize(WriteBlockObject.MyWriteBlockStruct, WriteBlockObject.MyComStruct, WriteBlockObject.MyLogin, WriteBlockObject.MyPort, WriteBlockObject.MyLog);

            ApciDef.ReturnCode uchRet = ApciDef.ReturnCode.NOERROR;
            // One CBaudrate serves every rate change of the run, using the unit's MID and the
            // parsed change delay.
            WriteBlockObject.baudrate = new CBaudrate(WriteBlockObject.MyWriteBlockStruct.uchMID,
                WriteBlockObject.MyWriteBlockStruct.ulBaudrateChangeDelay,
                WriteBlockObject.MyComStruct,
                WriteBlockObject.MyPort,
                WriteBlockObject.m_progress);
            if (WriteBlockObject.MyDownloader != null)
            {
                // A loader alone, without any MSW or CSW, is not written, and the whole flash
                // phase is skipped.
                if (WriteBlockObject.MySoftware != null || (WriteBlockObject.MyCSWList != null && WriteBlockObject.MyCSWList.Any()))
                {
                    uchRet = WriteBlockObject.LoginForFLASHWrite();
                    if (uchRet != ApciDef.ReturnCode.NOERROR)
                    {
                        WriteBlockObject.WriteBlockFailure(uchRet);
                        return;
                    }
                    // Tracker steps advance in the order the run performs them: login, loader
                    // write, loader completion, erase, MSW write and completion, then each CSW's
                    // erase, write and completion.
                    WriteBlockObject.m_progress.MoveToNextStep();

                    // The loader is written at the chosen DSW rate, with a switch only if the bus
                    // is at another rate.
                    if (WriteBlockObject.MyWriteBlockStruct.ulChosenDSWBaudRate != CBaudrate.GetCurrentBaudrate())
                    {
                        uchRet = WriteBlockObject.baudrate.Set(WriteBlockObject.MyWriteBlockStruct.ulChosenDSWBaudRate);
                        if (uchRet != ApciDef.ReturnCode.NOERROR)
                        {
                            WriteBlockObject.WriteBlockFailure(uchRet);
                            return;
                        }
                    }

                    //Download DL.
                    uchRet = WriteBlockObject.WriteDownLoader();
                    if (uchRet != ApciDef.ReturnCode.NOERROR)
                    {
                        WriteBlockObject.WriteBlockFailure(uchRet);
                        return;
                    }
                    WriteBlockObject.m_progress.MoveToNextStep();
                    //Send EOF+Delay.
                    uchRet = WriteBlockObject.SendDownloadComplete();
                    // The tracker is refreshed after the completion exchange whether or not it
                    // succeeded.
                    WriteBlockObject.m_progress.UpdateWorkDone();
                    if (uchRet != ApciDef.ReturnCode.NOERROR)
                    {
                        WriteBlockObject.WriteBlockFailure(uchRet);
                        return;
                    }
                    WriteBlockObject.m_progress.MoveToNextStep();

                    // Without sync erase, the MSW area is erased here, before the MSW rate switch,
                    // optionally with a partial erase request, and the run then waits the full
                    // erase delay. In sync-erase mode the erase happens later, just before the MSW
                    // write.
                    if (WriteBlockObject.MySoftware != null && !WriteBlockObject.MyWriteBlockStruct.bFLASHSyncErase)
                    {
                        if (WriteBlockObject.MyWriteBlockStruct.bFLASHPartialErase)
                        {
                            uchRet = WriteBlockObject.PartialErase(WriteBlockObject.MySoftware, false);
                            if (uchRet != ApciDef.ReturnCode.NOERROR)
                            {
                                WriteBlockObject.WriteBlockFailure(uchRet);
                                return;
                            }
                        }
                        /* Since we needed to be able to abort the flash erase process, which takes a very long time,
                         * we have chosen to split the delay in peaces of @deltaDelay (at most).*/
                        uint ulDelayLeft;
                        // For example, an erase delay of 650 is slept as 200, 200, 200 and 50,
                        // with the tracker refreshed after each slice.
                        uint deltaDelay = 200;

                        //Wait timeout ms.
                        ulDelayLeft = WriteBlockObject.MyWriteBlockStruct.ulFLASHEraseDelay;
                        while (ulDelayLeft > 0)
                        {
                            if (ulDelayLeft < deltaDelay)
                            {
                                deltaDelay = ulDelayLeft;
                            }

                            Thread.Sleep((int)deltaDelay);
                            ulDelayLeft -= deltaDelay;
                            WriteBlockObject.m_progress.UpdateWorkDone();
                        }
                    }

                    // The MSW rate is compared with the DSW rate chosen for the loader, not with
                    // the current bus rate, and the switch happens only when the two differ.
                    if (WriteBlockObject.MyWriteBlockStruct.ulChosenMSWBaudRate != WriteBlockObject.MyWriteBlockStruct.ulChosenDSWBaudRate)
                    {
                        uchRet = WriteBlockObject.baudrate.Set(WriteBlockObject.MyWriteBlockStruct.ulChosenMSWBaudRate);
                        WriteBlockObject.m_progress.UpdateWorkDone();
                        if (uchRet != ApciDef.ReturnCode.NOERROR)
                        {
                            WriteBlockObject.WriteBlockFailure(uchRet);
                            return;
                        }
                    }

                    if (WriteBlockObject.MySoftware != null)
                    {
                        if (WriteBlockObject.MyWriteBlockStruct.bFLASHSyncErase)
                        {
                            // The MSW sync erase carries its compressed flag, and the write starts
                            // only after that erase has been acknowledged.
                            uchRet = WriteBlockObject.PartialErase(WriteBlockObject.MySoftware, WriteBlockObject.MySoftware.IsCompressed());
                            WriteBlockObject.m_progress.UpdateWorkDone();
                            if (uchRet != ApciDef.ReturnCode.NOERROR)
                            {
                                WriteBlockObject.WriteBlockFailure(uchRet);
                                return;
                            }
                        }
                        if (WriteBlockObject.MyWriteBlockStruct.bFLASHSyncErase)
                        {
                            WriteBlockObject.m_progress.MoveToNextStep();
                        }
                        //Write SW.
                        uchRet = WriteBlockObject.WriteSoftware(WriteBlockObject.MySoftware);
                        if (uchRet != ApciDef.ReturnCode.NOERROR)
                        {
                            WriteBlockObject.WriteBlockFailure(uchRet);
                            return;
                        }
                        WriteBlockObject.m_progress.MoveToNextStep();
                        //Send EOF+Delay.
                        uchRet = WriteBlockObject.SendDownloadComplete();
                        if (uchRet != ApciDef.ReturnCode.NOERROR)
                        {
                            WriteBlockObject.WriteBlockFailure(uchRet);
                            return;
                        }
                        WriteBlockObject.m_progress.MoveToNextStep();
                    }

                    // Every CSW, in id order, is erased through PartialErase, which uses the sync
                    // erase request because Parse allows CSWs only with sync erase on; it is then
                    // written and closed with SendDownloadComplete, and the tracker advances after
                    // each stage.
                    if (MyCSWList != null)
                    {
                        foreach (Software Csw in MyCSWList)
                        {
                            uchRet = WriteBlockObject.PartialErase(Csw, Csw.IsCompressed());
                            WriteBlockObject.m_progress.UpdateWorkDone();
                            if (uchRet != ApciDef.ReturnCode.NOERROR)
                            {
                                WriteBlockObject.WriteBlockFailure(uchRet);
                                return;
                            }
                            WriteBlockObject.m_progress.MoveToNextStep();
                            //Write SW.
                            uchRet = WriteBlockObject.WriteSoftware(Csw);
                            if (uchRet != ApciDef.ReturnCode.NOERROR)
                            {
                                WriteBlockObject.WriteBlockFailure(uchRet);
                                return;
                            }
                            WriteBlockObject.m_progress.MoveToNextStep();
                            //Send EOF+Delay.
                            uchRet = WriteBlockObject.SendDownloadComplete();
                            if (uchRet != ApciDef.ReturnCode.NOERROR)
                            {
                                WriteBlockObject.WriteBlockFailure(uchRet);
                                return;
                            }
                            WriteBlockObject.m_progress.MoveToNextStep();
                        }
                    }

                    // Logging out of flash mode ends the flash phase; the dataset phase then logs
                    // in again with its own password.
                    uchRet = WriteBlockObject.LogOutOfFLASHWrite();
                    if (uchRet != ApciDef.ReturnCode.NOERROR)
                    {
                        WriteBlockObject.WriteBlockFailure(uchRet);
                        return;
                    }
                }
            }
            // The dataset phase runs the master EEPROM login, the area password reads, the area
            // writes and a logout. The MID is saved before the login for use in the logout below.
            if (WriteBlockObject.MyDataset != null)
            {
                byte uchTempMID = WriteBlockObject.MyWriteBlockStruct.uchMID;
                uchRet = WriteBlockObject.LoginMasterEEPROM();
                if (uchRet != ApciDef.ReturnCode.NOERROR)
                {
                    WriteBlockObject.WriteBlockFailure(uchRet);
                    return;
                }
                WriteBlockObject.m_progress.MoveToNextStep();

                // Area passwords must be read after the master login and before WriteDatasetsEx,
                // which logs in to each area with them.
                uchRet = WriteBlockObject.ReadAreaPasswords();
                if (uchRet != ApciDef.ReturnCode.NOERROR)
                {
                    WriteBlockObject.WriteBlockFailure(uchRet);
                    return;
                }

                uchRet = WriteBlockObject.WriteDatasetsEx(WriteBlockObject.baudrate);
                if (uchRet != ApciDef.ReturnCode.NOERROR)
                {
                    WriteBlockObject.WriteBlockFailure(uchRet);
                    return;
                }

                uchRet = ApciDef.ReturnCode.ERROR_ECU_NO_RESPONSE;
                // Logout is repeated while the unit gives no response or an ignored response, up
                // to numberOfRetries attempts, and the last result decides success.
                for (byte uchRetries = WriteBlockObject.MyComStruct.numberOfRetries; ((uchRet == ApciDef.ReturnCode.ERROR_ECU_NO_RESPONSE || uchRet == ApciDef.ReturnCode.ERROR_ECU_RESPONSE_IGNORED) && uchRetries > 0); uchRetries--)
                {
                    uchRet = WriteBlockObject.MyLogin.LogoutECU(uchTempMID, 0x03, WriteBlockObject.MyComStruct);
                }

                if (uchRet != ApciDef.ReturnCode.NOERROR)
                {
                    WriteBlockObject.WriteBlockFailure(uchRet);
                    return;
                }
            }
            // Reached only when every phase that ran succeeded, or when neither phase had anything
            // to do.
            WriteBlockObject.WriteblockThreadRet = ApciDef.ReturnCode.NOERROR;
            WriteBlockObject.m_progress.EndOk();
        }

        /// <summary>
        /// Chooses the three rates in turn with MaxValidBaudrate and stores them in the struct. The
        /// first error would end the selection, but MaxValidBaudrate always returns NOERROR.
        /// </summary>
        private ApciDef.ReturnCode ChooseValidBaudrates()
        {
            ApciDef.ReturnCode ret = MaxValidBaudrate(MyWriteBlockStruct.ulMSWBaudrate, this.ulStationMaxBaudRate, out MyWriteBlockStruct.ulChosenMSWBaudRate);
            if (ret != ApciDef.ReturnCode.NOERROR)
            {
                return ret;
            }
            ret = MaxValidBaudrate(MyWriteBlockStruct.ulDSWBaudrate, this.ulStationMaxBaudRate, out MyWriteBlockStruct.ulChosenDSWBaudRate);
            if (ret != ApciDef.ReturnCode.NOERROR)
            {
                return ret;
            }
            ret = MaxValidBaudrate(MyWriteBlockStruct.ulDSTBaudrate, this.ulStationMaxBaudRate, out MyWriteBlockStruct.ulChosenDSTBaudRate);
            if (ret != ApciDef.ReturnCode.NOERROR)
            {
                return ret;
            }
            return ApciDef.ReturnCode.NOERROR;
        }

        /// <summary>
        /// Picks one rate from a list of up to BaudrateTableSize entries, ended by the first zero,
        /// without exceeding ulMaxBaudrate. An empty list gives 9600, and a single entry is used if
        /// it is allowed, else the highest standard rate the limit permits. A longer list gives its
        /// highest entry within the limit, never below 9600.
        /// </summary>
        private ApciDef.ReturnCode MaxValidBaudrate(uint[] ulBaudrates, uint ulMaxBaudrate, out uint pulChosenBaudrate)
        {
            byte uchCounter;
            uint ulTempBaudrate;
            int iSize = 0;
            // Counts the leading non-zero entries; the tables are zeroed at the start of Parse, so
            // the count is the number of rates the package listed, at most six.
            for (uchCounter = 0; uchCounter < BaudrateTableSize; uchCounter++)
            {
                if (ulBaudrates[uchCounter] == 0)
                {
                    break;
                }
            }
            iSize = uchCounter;

            // With a single entry, 19200 under a 57600 limit is kept as given, while 115200 under
            // the same limit becomes 57600.
            if (iSize == 1)
            {
                /* There is only one baudrate available in Hex File, use it if possible else use maximum posible*/
                if (ulBaudrates[0] <= ulMaxBaudrate)
                {
                    pulChosenBaudrate = ulBaudrates[0];
                }
                else
                {
                    // Falls to the highest of 115200, 57600, 38400, 19200, 14400 and 9600 that is
                    // not above the limit; for example, a limit of 40000 gives 38400.
                    if (ulMaxBaudrate >= 14400)
                    {
                        if (ulMaxBaudrate >= 19200)
                        {
                            if (ulMaxBaudrate >= 38400)
                            {
                                if (ulMaxBaudrate >= 57600)
                                {
                                    if (ulMaxBaudrate >= 115200)
                                    {
                                        pulChosenBaudrate = 115200;
                                    }
                                    else
                                    {
                                        pulChosenBaudrate = 57600;
                                    }
                                }
                                else
                                {
                                    pulChosenBaudrate = 38400;
                                }
                            }
                            else
                            {
                                pulChosenBaudrate = 19200;
                            }
                        }
                        else
                        {
                            pulChosenBaudrate = 14400;
                        }
                    }
                    else
                    {
                        pulChosenBaudrate = 9600;
                    }
                }
            }
            else if (iSize == 0)
            {
                pulChosenBaudrate = 9600;
            }
            else
            {
                /*More than one baudrate is available, scroll table and seek for highest possible value*/
                pulChosenBaudrate = 9600;
                ulTempBaudrate = 9600;
                // Scans all six slots, and zero slots never beat the 9600 floor. For example,
                // 9600, 19200 and 115200 under a 57600 limit give 19200, and a list whose entries
                // are all above the limit gives 9600.
                for (uchCounter = 0; uchCounter < BaudrateTableSize; uchCounter++)
                {
                    if (ulBaudrates[uchCounter] <= ulMaxBaudrate)
                    {
                        if (ulBaudrates[uchCounter] > ulTempBaudrate)
                        {
                            ulTempBaudrate = ulBaudrates[uchCounter];
                        }
                    }
                }
                pulChosenBaudrate = ulTempBaudrate;
            }
            return ApciDef.ReturnCode.NOERROR;
        }
    }
}
