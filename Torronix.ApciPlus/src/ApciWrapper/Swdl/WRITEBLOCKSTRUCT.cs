/*
 * Plain data holder with no methods; all its fields are public and set and read elsewhere. Its
 * arrays are allocated at fixed sizes when the object is created: two 9-element char arrays, three
 * 6-entry baud rate tables next to their count bytes, and six 255-entry area tables next to the
 * uchNumberOfAreas count. Callers therefore fill existing arrays in place and must keep their
 * indexes within these sizes.
 */
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    class WRITEBLOCKSTRUCT
    {
        public byte uchMID;
        public byte uchMSW_MaxMessageLength;
        public byte uchDL_MaxMessageLength;
        public bool bFLASHPartialErase;
        public bool bFLASHSyncErase;
        public byte uchFLASHReprogramPWH;
        public byte uchFLASHReprogramPWL;
        public uint ulFLASHEraseDelay;
        public byte uchNumberOfMSWBaudrates;
        public byte uchNumberOfDSWBaudrates;
        public byte uchNumberOfDSTBaudrates;
        public uint ulChosenDSWBaudRate;
        public uint ulChosenMSWBaudRate;
        public uint ulChosenDSTBaudRate;
        public uint ulFLASHChecksumCalculationDelay;
        public uint ulMSWRestartDelay;
        public uint ulBaudrateChangeDelay;
        public byte uchEEPROMMasterPWH;
        public byte uchEEPROMMasterPWL;
        public byte uchNumberOfAreas;
        public char[] chECU_PN = new char[9];
        public char[] chMSW_PN = new char[9];
        public uint[] ulMSWBaudrate = new uint[6];
        public uint[] ulDSTBaudrate = new uint[6];
        public uint[] ulDSWBaudrate = new uint[6];
        public byte[] uchAreaId = new byte[255];
        public uint[] ulAreaStartAdress = new uint[255];
        public uint[] ulAreaEndAdress = new uint[255];
        public uint[] ulAreaRWPWAdress = new uint[255];
        public byte[] uchAreaPWH = new byte[255];
        public byte[] uchAreaPWL = new byte[255];
    }
}
