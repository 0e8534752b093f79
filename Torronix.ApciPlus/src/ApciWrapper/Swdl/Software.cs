/*
 * Turns an Intel HEX software image into a queue of write messages whose command byte depends on
 * the address. Addresses up to 0x7FFFF use 0x50 plus address bits 16-23 and a 7-byte header with a
 * 16-bit address. Addresses up to 0xFFFFFF use 0x4F and an 8-byte header with a 24-bit address.
 * Consecutive bytes with the same command share a message, which is queued when the address jumps,
 * the command changes, the size limit is hit or EOF arrives. The lowest and highest addresses, an
 * id and a compressed flag are kept for the caller.
 */
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.ApciWrapper.Swdl
{
    internal class Software
    {
        private IntelHex MyIntelHex;
        private WriteblockQueue MyQueue = new WriteblockQueue();
        private WRITEBLOCKSTRUCT MyWriteBlockStruct;
        private J1587SendMessage MSWMessage;
        private byte uchLastCommand;
        private uint ulLastAddress;
        /// <summary>
        /// Starts at uint.MaxValue, so GetLimits returns uint.MaxValue and 0 when no byte was read.
        /// </summary>
        private uint ulLowestAddress;
        private uint ulHighestAddress;
        /// <summary>
        /// True until the first data byte; it is not reset at EOF.
        /// </summary>
        private bool bFirst;
        private byte m_uchId;
        private bool m_isCompressed;

        public Software(WRITEBLOCKSTRUCT InWriteBlockStruct)
        {
            MyWriteBlockStruct = InWriteBlockStruct;
            ulLowestAddress = uint.MaxValue;
            ulHighestAddress = 0;
            // Seven-byte template; the header is rebuilt to 7 or 8 bytes whenever a message
            // starts.
            var header = new byte[7];
            header[0] = 172;
            header[1] = 254;
            header[2] = MyWriteBlockStruct.uchMID;
            header[3] = 0;
            header[4] = 80; // 50
            header[5] = 0;
            header[6] = 0;
            MSWMessage = new J1587SendMessage(header, 1);
            bFirst = true;
            ulLastAddress = 0;
            m_uchId = 0;
            m_isCompressed = false;
            MyIntelHex = new IntelHex();
        }

        /// <summary>
        /// Returns ERROR_MEMORY_OUT_OF_RANGE for an address above 0xFFFFFF, otherwise OK.
        /// pulNumberOfData grows by each queued message's length minus its header size.
        /// </summary>
        public byte PutIntelhexLine(string pszIntelhexLine, ref uint pulNumberOfData)
        {
            uint ulAddress;
            byte uchRetval;
            byte uchData;
            byte uchCommand;

            MyIntelHex.PutIntelhexLine(pszIntelhexLine);
            while ((uchRetval = MyIntelHex.GetDataArray(out ulAddress, out uchData)) != 3) // New line to read
            {
                if (uchRetval == 0) // Characters in data buffer
                {
                    if (ulAddress < ulLowestAddress)
                        ulLowestAddress = ulAddress;
                    if (ulAddress > ulHighestAddress)
                        ulHighestAddress = ulAddress;
                    if (ulAddress <= 0x7ffff)
                    {
                        // Example: address 0x3ABCD gives command 0x53 with address bytes AB CD.
                        uchCommand = (byte)((ulAddress & 0xff0000) >> 16);
                        uchCommand += 0x50; // 16x Symboltabellen
                    }
                    else if (ulAddress <= 0xffffff)
                    {
                        // Example: address 0x123456 gives address bytes 12 34 56 in the header.
                        uchCommand = 0x4f; // Programkoden
                    }
                    else
                    {
                        return (byte)ApciDef.ReturnCode.ERROR_MEMORY_OUT_OF_RANGE;
                    }
                    if (bFirst)
                    {
                        if (uchCommand == 0x4f)
                        {
                            MSWMessage.MessageData[4] = uchCommand;
                            MSWMessage.MessageData[5] = (byte)((ulAddress & 0xff0000) >> 16);
                            MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                            MSWMessage.MessageData[7] = (byte)(ulAddress & 0xff);
                            MSWMessage.Length = 8;
                        }
                        else
                        {
                            MSWMessage.MessageData[4] = uchCommand;
                            MSWMessage.MessageData[5] = (byte)((ulAddress & 0xff00) >> 8);
                            MSWMessage.MessageData[6] = (byte)(ulAddress & 0xff);
                            MSWMessage.Length = 7;
                        }
                        bFirst = false;
                    }
                    else
                    {
                        // A command change also covers crossing a 64K boundary below 0x80000,
                        // which the 16-bit header address cannot express. The check precedes
                        // adding the byte, so a message reaches uchDL_MaxMessageLength - 1 bytes.
                        if ((ulLastAddress + 1 != ulAddress) || (MSWMessage.Length >= MyWriteBlockStruct.uchDL_MaxMessageLength - 1) || (uchCommand != uchLastCommand))
                        // Check if buffer is full or if area changes
                        // First byte in message os computed after 1 complete message is fetched
                        {
                            // Byte 3 counts the bytes after the first four; no separate data count
                            // is written, unlike in Dataset and Downloader.
                            MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);
                            MyQueue.Put(MSWMessage);
                            // The header size follows the command of the message being queued, not
                            // that of the new byte.
                            if (uchLastCommand == 0x4f)
                            {
                                pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);
                            }
                            else
                            {
                                pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 7);
                            }
                            if (uchCommand == 0x4f)
                            {
                                MSWMessage.MessageData[4] = uchCommand;
                                MSWMessage.MessageData[5] = (byte)((ulAddress & 0xff0000) >> 16);
                                MSWMessage.MessageData[6] = (byte)((ulAddress & 0xff00) >> 8);
                                MSWMessage.MessageData[7] = (byte)(ulAddress & 0xff);
                                MSWMessage.Length = 8;
                            }
                            else
                            {
                                MSWMessage.MessageData[4] = uchCommand;
                                MSWMessage.MessageData[5] = (byte)((ulAddress & 0xff00) >> 8);
                                MSWMessage.MessageData[6] = (byte)(ulAddress & 0xff);
                                MSWMessage.Length = 7;
                            }
                        }
                    }
                    MSWMessage.Add(uchData);
                    uchLastCommand = uchCommand;
                    ulLastAddress = ulAddress;
                }
                else if (uchRetval == 4) // End of file
                {
                    // bFirst is false once any byte was read, so an image without data queues
                    // nothing.
                    if (!bFirst) // Avoid sending additional read data message
                    {
                        MSWMessage.MessageData[3] = (byte)(MSWMessage.Length - 4);
                        MyQueue.Put(MSWMessage);
                        if (uchLastCommand == 0x4f)
                        {
                            pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 8);
                        }
                        else
                        {
                            pulNumberOfData = (uint)(pulNumberOfData + MSWMessage.Length - 7);
                        }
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

        public void GetLimits(out uint ulInLowestAddress, out uint ulInHighestAddress)
        {
            ulInLowestAddress = ulLowestAddress;
            ulInHighestAddress = ulHighestAddress;
        }

        /// <summary>
        /// The id and compressed flag are only stored here and take no part in building messages.
        /// </summary>
        public byte GetId()
        {
            return m_uchId;
        }

        public void SetId(byte uchId)
        {
            m_uchId = uchId;
        }

        public bool IsCompressed()
        {
            return m_isCompressed;
        }

        public void SetCompressed(bool isCompressed)
        {
            m_isCompressed = isCompressed;
        }
    }
}
