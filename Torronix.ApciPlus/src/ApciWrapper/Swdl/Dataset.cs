/*
 * Splits an Intel HEX dataset into queued write messages, keeping one queue per area id. Each line
 * goes through IntelHex, and each returned byte is mapped to the first configured area whose
 * inclusive address range holds it. Bytes are appended to a single message under construction.
 * That message is queued under its area when the address jumps, the area changes, the size limit
 * is reached or the EOF record arrives. Callers feed lines until EOF, then drain each area with
 * IsThereAnyDataForArea and GetNextMessage.
 */
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class Dataset
    {
        private IntelHex MyIntelHex;
        /// <summary>
        /// There is one queue for every possible byte value, so an area id taken from the
        /// write-block struct always indexes inside the array.
        /// </summary>
        private WriteblockQueue[] MyQueue = new WriteblockQueue[256]; // EEPROM areas 0-255 can only be specified by the Target.
        private WRITEBLOCKSTRUCT MyWriteBlockStruct;
        private J1587SendMessage MSWMessage;
        private byte uchLastArea;
        private uint ulLastAddress;
        /// <summary>
        /// True until the first data byte of a file writes the start address into bytes 6 and 7; it
        /// is reset after EOF so that the next file starts a new message.
        /// </summary>
        private bool bFirst;

        public Dataset(WRITEBLOCKSTRUCT InWriteBlockStruct)
        {
            // Eight-byte header template; the code treats the first eight bytes of every message
            // as header and counts data bytes as Length minus 8.
            var header = new byte[8];

            for (var i = 0; i < MyQueue.Length; i++)
            {
                MyQueue[i] = new WriteblockQueue();
            }
            MyWriteBlockStruct = InWriteBlockStruct;
            header[0] = 172;
            header[1] = 254;
            header[2] = MyWriteBlockStruct.uchMID;
            header[3] = 0;
            header[4] = 59; // 3B
            header[5] = 0;
            header[6] = 0;
            header[7] = 0;
            MSWMessage = new J1587SendMessage(header, 1);
            bFirst = true;
            ulLastAddress = 0;
            MyIntelHex = new IntelHex();
        }

        /// <summary>
        /// Returns ERROR_UNKNOWN_AREA when a byte lies outside every area, otherwise OK.
        /// pulNumberOfData grows by the data bytes of each message queued during this call.
        /// </summary>
        public byte PutIntelhexLine(string pszIntelhexLine, ref uint pulNumberOfData)
        {
            byte uchArea;
            uint ulAddress;
            byte uchRetval;
            byte uchData;

            MyIntelHex.PutIntelhexLine(pszIntelhexLine);
            while ((uchRetval = MyIntelHex.GetDataArray(out ulAddress, out uchData)) != 3) // New line to read
            {
                if (uchRetval == 0) // Characters in data buffer
                {
                    // The loop keeps the first area whose range contains the address, so with
                    // overlapping ranges the earlier entry wins.
                    uchArea = byte.MaxValue; // Nothing to compare with
                    var bAreaFound = false;
                    for (var i = 0; i < MyWriteBlockStruct.uchNumberOfAreas; i++)
                    {
                        if ((MyWriteBlockStruct.ulAreaStartAdress[i] <= ulAddress) && (ulAddress <= MyWriteBlockStruct.ulAreaEndAdress[i]))
                        {
                            uchArea = MyWriteBlockStruct.uchAreaId[i];
                            bAreaFound = true;
                            break;
                        }
                        // else error will be forced below
                    }
                    if (!bAreaFound)
                    {
                        return (byte)ApciDef.ReturnCode.ERROR_UNKNOWN_AREA;
                    }
                    if (bFirst)
                    {
                        MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                        MSWMessage.MessageData[7] = (byte)(ulAddress & 0x00ff);
                        bFirst = false;
                    }
                    else
                    {
                        // The check runs before the byte is added, so a message reaches at most
                        // uchMSW_MaxMessageLength - 1 bytes. With a limit of 21, a message of
                        // length 20 (12 data bytes) is queued when the next byte arrives.
                        if ((ulLastAddress + 1 != ulAddress) || (MSWMessage.Length > MyWriteBlockStruct.uchMSW_MaxMessageLength - 2) || (uchArea != uchLastArea))
                        // Check if buffer is full or if area changes
                        // First byte in message is computed after 1 complete message is fetched
                        {
                            // Byte counter must not be added if length == 8 and 4 bytes address
                            if (MSWMessage.Length != 8) 
                            {
                                // Example with 12 data bytes and Length 20: byte 3 gets 16 and
                                // byte 5 gets 12, while bytes 6 and 7 already hold the start
                                // address of this run.
                                MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);
                                MSWMessage.MessageData[5] = (byte)(MSWMessage.Length - 8);
                                MyQueue[uchLastArea].Put(MSWMessage);
                                pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);

                                // The next message starts at the current address, which either
                                // broke the run or belongs to another area.
                                MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                                MSWMessage.MessageData[7] = (byte)(ulAddress & 0x00ff);
                                MSWMessage.Length = 8;
                            }
                        }
                    }
                    MSWMessage.Add(uchData);
                    uchLastArea = uchArea;
                    ulLastAddress = ulAddress;
                }
                else if (uchRetval == 4) // End of file
                {
                    // Queues the unfinished message and resets bFirst and ulLastAddress, so a
                    // following file starts its own message.
                    if (MSWMessage.Length != 8)
                    {
                        MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);
                        MSWMessage.MessageData[5] = (byte)(MSWMessage.Length - 8);
                        MyQueue[uchLastArea].Put(MSWMessage);
                        pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);
                        MSWMessage.Length = 8;
                        bFirst = true;
                        ulLastAddress = 0;
                    }
                    return (byte)ApciDef.ReturnCode.APCIDLL_RESULT_OK;
                }
            }
            //Get more intelhex data
            return (byte)ApciDef.ReturnCode.APCIDLL_RESULT_OK;
        }

        public bool GetNextMessage(byte uchArea, out J1587SendMessage OutMessage)
        {
            // uchArea is a byte and the array holds 256 queues, so every value indexes a valid
            // queue.
            return MyQueue[uchArea].Get(out OutMessage);
        }

        public bool IsThereAnyDataForArea(byte uchArea)
        {
            return MyQueue[uchArea].IsThereAnyData();
        }
    }
}
