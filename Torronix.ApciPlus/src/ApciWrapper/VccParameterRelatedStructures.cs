using System;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.ApciWrapper
{
    /// <summary>
    /// J1587 receive message structure
    /// </summary>
    public class J1587ReceiveMessage 
    {
        byte[] message;
        byte length;
        uint time;
        byte csOk;

        /// <summary>
        /// Construction with all values
        /// </summary>
        /// <param name="message">The receive buffer, including the "header" (SM current Priority)</param>
        /// <param name="length">The number of bytes in pBuf, including Header, MID, .. Msg fragments and Checksum</param>
        /// <param name="time">Reception time</param>
        /// <param name="csOk">Checksum OK indication</param>
        public J1587ReceiveMessage(byte[] message, byte length, uint time, byte csOk)
        {
            this.message = message;
            this.length = length;
            this.time = time;
            this.csOk = csOk;
        }

        /// <summary>
        /// Copy construction
        /// </summary>
        /// <param name="other">Other object to copy from</param>
        internal J1587ReceiveMessage(J1587ReceiveMessage other)
        {
            // Makes a deep copy of the buffer, so changes to the source afterwards do not reach
            // this copy.
            this.message = new byte[other.message.Length];
            other.message.CopyTo(this.message,0);
            this.length = other.length;
            this.time = other.time;
            this.csOk = other.csOk;
        }

        private const int MAX_MESSAGE_LENGTH_MAILBOX = 255;

        /// <summary>
        /// Standard contruction
        /// </summary>
        public J1587ReceiveMessage()
        {
            // A new message starts with a full 255-byte buffer and a Length of 0; Length is
            // separate from the buffer size.
            this.message = new byte[MAX_MESSAGE_LENGTH_MAILBOX];
        }

        /// <summary>
        /// The receive buffer, including the "header" (SM current Priority)
        /// </summary>
        public byte[] Message
        {
            get { return this.message; }
            internal set { this.message = value; }
        }

        /// <summary>
        /// The number of bytes in pBuf, including Header, MID, .. Msg fragments and  Checksum
        /// </summary>
        public byte Length
        {
            get { return this.length; }
            set { this.length = value; }
        }

        /// <summary>
        /// Reception time
        /// </summary>
        public uint TimeStamp
        {
            get { return this.time; }
            internal set { this.time = value; }
        }

        /// <summary>
        /// Checksum OK indication
        /// </summary>
        public byte CsOk
        {
            get { return csOk; }

            internal set { csOk = value; }
        }
    }

    /// <summary>
    /// J1587 send message structure
    /// </summary>
    public class J1587SendMessage
    {
        private const int MAX_MESSAGE_LENGTH_SEND = 255;

        /// <summary>
        /// The buffer is always 255 bytes, so input longer than 255 bytes throws in the
        /// constructors and in Add.
        /// </summary>
        private byte[] data = new byte[255];
        private int usedLength = 0;

        private byte priority;

        /// <summary>
        /// Creates J1587SendMessage
        /// </summary>
        /// <param name="dataBytes">The data bytes to send</param>
        /// <param name="priority">Message priority</param>
        public J1587SendMessage(byte[] dataBytes, byte priority)
        {
            // Copies the bytes into the private buffer so that later changes to dataBytes have no
            // effect on this message.
            Array.Copy(dataBytes, data, dataBytes.Length);
            usedLength = dataBytes.Length;
            this.priority = priority;
        }

        /// <summary>
        /// Copy construction
        /// </summary>
        /// <param name="other">Other J1587SendMessage</param>
        public J1587SendMessage(J1587SendMessage other)
        {
            // Copies only the used length, so the bytes past Length are left as zero.
            Array.Copy(other.MessageData, data, other.Length);
            usedLength = other.Length;

            this.priority = other.priority;
            this.MailboxNumber = other.MailboxNumber;
            this.Timeout = other.Timeout;
            this.NumberOfWantedAnswers = other.NumberOfWantedAnswers;
        }

        /// <summary>
        /// The buffer containing the J1587 frames to send including MIDs if needed.
        /// </summary>
        public byte[] MessageData
        {
            get { return data; }
            // Assigning this replaces the buffer without changing Length, so the caller must keep
            // the two consistent.
            set { data = value; }
        }

        /// <summary>
        /// The index of the mailbox to use for this message. Should be in the range 0-5
        /// </summary>
        public byte MailboxNumber { get; set; } 

        /// <summary>
        /// Number of answers (ACKs) to receive before the message is regarded as sent and sending continue with next message (if any).
        /// If NumberOfWantedAnswers equals 0xFF, the value in the J1939/J1708 handler block is used.
        /// </summary>
        public uint NumberOfWantedAnswers { get; set; } 

        /// <summary>
        /// Time to wait for ACK before a new send attempt, if the ACK is not received in time
        /// </summary>
        public uint Timeout { get; set; }

        /// <summary>
        /// J1587 Priority (1-8)
        /// </summary>
        public byte Priority
        {
            get { return priority; }
        }

        /// <summary>
        /// Returns the buffer length of not null data
        /// </summary>
        public int Length
        {
            get { return usedLength; }
            set { usedLength = value; }
        }

        /// <summary>
        /// Adds a byte value at the end of the data buffer and increments buffer length
        /// </summary>
        /// <param name="value">The byte to add</param>
        public void Add(byte value)
        {
            // Once the buffer is full, this throws IndexOutOfRangeException.
            data[usedLength++] = value;
        }
    }

    /// <summary>
    /// The MailBoxFilter that states what types of messages ARE NOT to enter the Mailbox.
    /// Entering no values results in all messages being accepted.
    /// </summary>
    public class MailboxFilter
    {
        internal mailboxFilter filter;

        /// <summary>
        /// Created with specified MID:s or PID:s that should be ignored.
        /// </summary>
        /// <param name="SendMID">MID (not PID)</param>
        /// <param name="PID">An MID that is previously registered as a "Proprietary B-MID"</param>
        /// <param name="RecMID">MID (not PID)</param>
        /// <param name="PCMD">MID (not PID)</param>
        /// <param name="PPID">An MID that is previously registered as a "Proprietary B-MID"</param>
        public MailboxFilter(ushort SendMID = 0x270F, ushort PID = 0x270F, ushort RecMID = 0x270F, ushort PCMD = 0x270F, ushort PPID = 0x270F)
        {
            filter = new mailboxFilter();
            filter.wSendMID = SendMID;
            filter.wPID = PID;
            filter.wRecMID = RecMID;
            filter.wPCMD = PCMD;
            filter.wPPID = PPID;
        }

        public MailboxFilter(MailboxFilter other)
        {
            this.filter = new mailboxFilter();
            this.filter.wSendMID = other.SendMID;
            this.filter.wPID = other.PID;
            this.filter.wRecMID = other.RecMID;
            this.filter.wPCMD = other.PCMD;
            this.filter.wPPID = other.PPID;
        }

        /// <summary>
        /// MID (not PID)
        /// </summary>
        public ushort SendMID
        {
            get { return filter.wSendMID; }
            set { filter.wSendMID = value; }
        }

        /// <summary>
        /// PID that is previously registered as a "Proprietary B-MID"
        /// </summary>
        public ushort PID
        {
            get { return filter.wPID; }
            set { filter.wPID = value; }
        }

        /// <summary>
        /// MID (not PID)
        /// </summary>
        public ushort RecMID
        {
            get { return filter.wRecMID; }
            set { filter.wRecMID = value; }
        }

        /// <summary>
        /// MID (not PID)
        /// </summary>
        public ushort PCMD
        {
            get { return filter.wPCMD; }
            set { filter.wPCMD = value; }
        }

        /// <summary>
        /// PID that is previously registered as a "Proprietary B-MID"
        /// </summary>
        public ushort PPID
        {
            get { return filter.wPPID; }
            set { filter.wPPID = value; }
        }

        public override string ToString()
        {
            return String.Format("SendMID:{0}, PID:{1}, RecMid:{2}, PCMD:{3}, PPID:{4}", filter.wSendMID, filter.wPID,
                                 filter.wRecMID, filter.wPCMD, filter.wPPID);
        }

        /// <summary>
        /// Struct used by RP1210 API. Defines the available filter properties.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4,
            CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public struct mailboxFilter
        {
            public ushort wSendMID;
            public ushort wPID;
            public ushort wRecMID;
            public ushort wPCMD;
            public ushort wPPID;
        }
    }
}
