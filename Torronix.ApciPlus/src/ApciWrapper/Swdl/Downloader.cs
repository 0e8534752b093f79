/*
 * Turns an Intel HEX image for a 16-bit address space into one queue of write messages. Lines pass
 * through IntelHex, and consecutive bytes are appended to one message. That message is queued when
 * the address jumps or the message reaches 20 bytes, and the last one is queued at the EOF record.
 * Alongside, the lowest and highest data addresses seen are recorded for GetLimits. Callers feed
 * lines until EOF and then drain the queue with GetNextMessage.
 */
using System;

using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class Downloader
    {
        private IntelHex MyIntelHex;
        private WriteblockQueue MyQueue = new WriteblockQueue();
        private WRITEBLOCKSTRUCT MyWriteBlockStruct;
        private J1587SendMessage MSWMessage;
        private uint ulLastAddress;
        private bool bFirstTime;
        /// <summary>
        /// Starts at 0xffff while ulHighestAddress starts at 0, so the first data byte sets both.
        /// </summary>
        private uint ulLowestAddress;
        private uint ulHighestAddress;
        /// <summary>
        /// Set by any data byte. GetLimits clears it but not the limits themselves, so later limits
        /// still include addresses from earlier calls.
        /// </summary>
        private bool bAnyData;

        public Downloader(WRITEBLOCKSTRUCT InWriteBlockStruct)
        {
            MyWriteBlockStruct = InWriteBlockStruct;
            ulLowestAddress = 0xffff;
            ulHighestAddress = 0;
            bAnyData = false;
            // Eight-byte header template; bytes 6 and 7 receive the start address, and data bytes
            // are counted as Length minus 8.
            var header = new byte[8];
            header[0] = 172;
            header[1] = 254;
            header[2] = MyWriteBlockStruct.uchMID;
            header[3] = 0;
            header[4] = 66; // 42
            header[5] = 0;
            header[6] = 0;
            header[7] = 0;
            MSWMessage = new J1587SendMessage(header, 1);
            bFirstTime = true;
            ulLastAddress = 0;
            MyIntelHex = new IntelHex();
        }

        /// <summary>
        /// Returns ERROR_MEMORY_OUT_OF_RANGE for an address above 0xffff, since only two address
        /// bytes fit in the header. Otherwise it returns OK and adds the data bytes of each queued
        /// message to pulNumberOfData.
        /// </summary>
        public byte PutIntelhexLine(string pszIntelhexLine, ref uint pulNumberOfData)
        {
            uint ulAddress;
            byte uchRetval;
            byte uchData;

            MyIntelHex.PutIntelhexLine(pszIntelhexLine);
            while ((uchRetval = MyIntelHex.GetDataArray(out ulAddress, out uchData)) != 3) // New line to read
            {
                if (uchRetval == 0) // Characters in data buffer
                {
                    bAnyData = true;
                    if (ulAddress < ulLowestAddress)
                        ulLowestAddress = ulAddress;
                    if (ulAddress > ulHighestAddress)
                        ulHighestAddress = ulAddress;
                    if (ulAddress > 0xffff)
                        return (byte)ApciDef.ReturnCode.ERROR_MEMORY_OUT_OF_RANGE;
                    if (bFirstTime)
                    {
                        MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                        MSWMessage.MessageData[7] = (byte)(ulAddress & 0x00ff);
                        bFirstTime = false;
                    }
                    else
                    {
                        // The check precedes adding the byte, so a message grows to 20 bytes (12
                        // data bytes) and the next byte starts a new message.
                        if ((ulLastAddress + 1 != ulAddress) || (MSWMessage.Length >= 20))
                        // Check if buffer is full
                        // First byte in message os computed after 1 complete message is fetched
                        {
                            //Byte counter must not be added if length==8 and 4 bytes address
                            if (MSWMessage.Length != 8)
                            {
                                // Byte 3 counts the bytes after the first four and byte 5 counts
                                // the data bytes, so a full message of 20 gives 16 and 12.
                                MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);

                                MSWMessage.MessageData[5] = (byte)(MSWMessage.Length - 8);
                                MyQueue.Put(MSWMessage);
                                pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);

                                MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                                MSWMessage.MessageData[7] = (byte)(ulAddress & 0x00ff);
                                MSWMessage.Length = 8;
                            }
                        }
                    }
                    MSWMessage.Add(uchData);
                    ulLastAddress = ulAddress;
                }
                else if (uchRetval == 4) // End of file
                {
                    // bFirstTime and ulLastAddress are not reset here, unlike in Dataset.
                    if (MSWMessage.Length != 8) // Avoid sending additional read data message
                    {
                        MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);

                        MSWMessage.MessageData[5] = (byte)(MSWMessage.Length - 8);
                        MyQueue.Put(MSWMessage);
                        pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);
                    }
                    return (byte)ApciDef.ReturnCode.APCIDLL_RESULT_OK;
                }
            }
            //Get more intelhex data
            return (byte)ApciDef.ReturnCode.APCIDLL_RESULT_OK;
        }

        public bool GetNextMessage(out J1587SendMessage OutMessage)
        {
            return MyQueue.Get(out OutMessage);
        }

        /// <summary>
        /// Reports 0 and 0 when no data byte arrived since the previous call, otherwise the running
        /// limits.
        /// </summary>
        public void GetLimits(out uint ulInLowestAddress, out uint ulInHighestAddress)
        {
            if (!bAnyData)
            {
                ulInLowestAddress = 0;
                ulInHighestAddress = 0;
            }
            else
            {
                ulInLowestAddress = ulLowestAddress;
                ulInHighestAddress = ulHighestAddress;
            }
            bAnyData = false;	//Prepared for next time
        }
    }
}
