/*
 * Accepts J1587 frames, keeps those that match the mailbox's filters and queues them for a reader
 * that polls GetNextMessage or waits on the shared semaphore. PutMessage is the entry point: it
 * drops the checksum byte, splits the frame into single parameters and hands each one to
 * InsertMessage or InsertMessagePage2, or, for PID 192 parts, to Save192MessagePart.
 * Save192MessagePart rebuilds multi-part transfers per sending MID and records a finished one,
 * which PutMessage then collects through GetComplete192Message and feeds back into itself. ulCount
 * is the number of messages the mailbox still accepts: every enqueue lowers it and releases the
 * semaphore once, and nothing is queued while it is zero.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    /// <summary>
    /// In raw mode whole frames are queued after at most a sender-MID check; otherwise frames are
    /// split, and each parameter is filtered and queued on its own.
    /// </summary>
    internal class MailboxPorted : IMailbox, IDisposable
    {
        #region Static fields

        /// <summary>
        /// Bounds of the PID bands that decide a parameter's size: below 128 the PID carries one
        /// data byte, 128 to 191 two bytes, and 192 to 253 a count byte plus that many bytes; 254
        /// and 255 are handled separately.
        /// </summary>
        private const int PID_128 = 128;
        private const int PID_192 = 192;
        private const int PID_254 = 254;
        private const int PID_255 = 255;

        /// <summary>
        /// Capacity of Filters; AddFilter refuses any filter beyond this.
        /// </summary>
        private const int MAX_NUMBER_OF_FILTERS = 10;

        private const int MAILBOX_PAGE_2 = 1;
        private const int MAILBOX_PAGE_1 = 0;

        #endregion

        #region Fields

        /// <summary>
        /// Nullable so Dispose can mark the mailbox as closed; SetCount(uint) does nothing once it
        /// is null, while the other members keep working.
        /// </summary>
        private byte? mailboxId;

        /// <summary>
        /// Only the first uchNumberOfFilters entries are live, and ClearFilters resets that count
        /// without emptying the array. In every filter field 9999 acts as a wildcard that matches
        /// any value.
        /// </summary>
        private MailboxFilter[] Filters = new MailboxFilter[MAX_NUMBER_OF_FILTERS];
        Log MyLog;

        private byte uchNumberOfFilters;

        /// <summary>
        /// Messages waiting for the client; ClearFilters replaces it with a new empty queue.
        /// </summary>
        private ConcurrentQueue<J1587ReceiveMessage> Queue;
        /// <summary>
        /// Number of messages the mailbox may still accept. Each enqueue decrements it, and
        /// PutMessage and the insert methods return without queuing while it is 0, so a new mailbox
        /// accepts nothing until a count is set.
        /// </summary>
        private ulong ulCount;
        /// <summary>
        /// Released once per enqueued message, so a reader can wait on it for new data; every use
        /// is guarded for null.
        /// </summary>
        private SemaphoreSlim hSemaphore;

        /// <summary>
        /// When set, PutMessage queues whole frames and skips parameter splitting.
        /// </summary>
        private bool bRawMailBox;

        /// <summary>
        /// Reassembly state for PID 192 transfers, indexed by sending MID so each sender has one
        /// transfer in progress: the message being built, the last accepted part number (255
        /// meaning none, so any continuation is refused), and the expected byte count.
        /// </summary>
        private J1587ReceiveMessage[] Saved192Message = new J1587ReceiveMessage[256];
        private byte[] Saved192uchPartNumber = new byte[256];
        private byte[] Saved192uchTotalLength = new byte[256];
        /// <summary>
        /// MID whose transfer is complete but not yet collected, or 9999 when there is none. Being
        /// a single slot, it holds only one finished transfer at a time.
        /// </summary>
        private short Saved192sMID;

        #endregion

        #region Constructor

        /// <summary>
        /// The semaphore is shared with the caller, who waits on it. ulCount starts at 0, so
        /// nothing is accepted until SetCount, IncCount or AddCount raises it.
        /// </summary>
        internal MailboxPorted(uint size, bool raw, SemaphoreSlim semaphore, byte mailboxId)
        {
            hSemaphore = semaphore;
            this.mailboxId = mailboxId;
            ulCount = 0;
            bRawMailBox = raw;
            Queue= new ConcurrentQueue<J1587ReceiveMessage>();
            Saved192sMID = 9999;
            // Marks every sender as having no transfer in progress, so a continuation part that
            // arrives before its part 0 fails the sequence check in Save192MessagePart.
            for (int i = 0; i < 256; i++)
            {
                Saved192uchPartNumber[i] = PID_255;
            }
            MyLog = new Log();
        }

        #endregion

        #region Disposable

        /// <summary>
        /// Only clears mailboxId. The queue and filters stay usable; afterwards SetCount(uint) is
        /// ignored and log lines show an empty id.
        /// </summary>
        public void Dispose()
        {
            if (mailboxId != null)
            {
                mailboxId = null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the oldest queued message, or null when the queue is empty. It never waits on or
        /// releases the semaphore, so callers that use the semaphore manage its permits themselves.
        /// </summary>
        public J1587ReceiveMessage GetNextMessage()
        {
            Helper.APCIDEBUG("[" + mailboxId + "]" + "IN: - GetNextMessage ulCount:" + ulCount + " Queue count:" + Queue.Count);
            J1587ReceiveMessage ReturnMessage = null;

            if (Queue.Count > 0)
            {
                Queue.TryDequeue(out ReturnMessage);
            }

            Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT: - GetNextMessage ulCount:" + ulCount + " Queue count:" + Queue.Count);
            return ReturnMessage;
        }

        /// <summary>
        /// Ignored after Dispose; the ulong overload below sets the count unconditionally.
        /// </summary>
        public void SetCount(uint count)
        {
            if (mailboxId != null)
            {
                ulCount = count;
            }
        }

        #endregion

        #region IMailbox Members

        /// <summary>
        /// Returns false when all MAX_NUMBER_OF_FILTERS slots are taken. Otherwise it stores a new
        /// MailboxFilter built from the argument in the next free slot. Filters are checked in the
        /// order they were added.
        /// </summary>
        public bool AddFilter(MailboxFilter filter)
        {
            if (uchNumberOfFilters >= MAX_NUMBER_OF_FILTERS)
            {
                return false;
            }
            else
            {
                Filters[uchNumberOfFilters] = new MailboxFilter(filter);
                uchNumberOfFilters++;
                return true;
            }
        }

        public void ClearAllFilters()
        {
            ClearFilters();
        }

        /// <summary>
        /// Removes all filters and discards every queued message. The semaphore is drained with
        /// Wait(0) until that fails, so its permits no longer announce messages that are gone.
        /// ulCount is left unchanged.
        /// </summary>
        public void ClearFilters()
        {
            uchNumberOfFilters = 0;

            if (hSemaphore != null)
            {
                while (hSemaphore.Wait(0)) ;
            }

            Queue = null;
            Queue = new ConcurrentQueue<J1587ReceiveMessage>();
        }

        /// <summary>
        /// Adds one wanted message. Returns true without changing the count when ulCount is already
        /// 0xFFFFFFFF, and returns false after a normal increment.
        /// </summary>
        public bool IncCount()
        {
            if (ulCount == 0xFFFFFFFF)
            {
                return true;
            }
            else
            {
                ulCount++;
                return false;
            }
        }

        public bool AddCount(ulong ulAddCount)
        {
            // Refuses the addition, returning false, when the sum would pass 0xFFFFFFFF. For
            // example, with ulCount 0xFFFFFFF0, adding 0x20 is refused and adding 0x0F is
            // accepted, giving exactly 0xFFFFFFFF.
            if (ulCount > (0xFFFFFFFF - ulAddCount))
            {
                return false;
            }
            else
            {
                ulCount += ulAddCount;
                return true;
            }
        }

        public void SetCount(ulong ulInCount)
        {
            ulCount = ulInCount;
        }

        /// <summary>
        /// Entry point for one received frame, laid out as MID, parameters, checksum, with CsOk set
        /// when the checksum held. It works on a new J1587ReceiveMessage built from the argument,
        /// and the Length change below acts on that instance. Any exception is logged with a fixed
        /// code and ends processing of the frame.
        /// </summary>
        public void PutMessage(J1587ReceiveMessage RealInMessage)
        {
            J1587ReceiveMessage TempMessage = null;
            J1587ReceiveMessage InMessage;

            byte i;
            byte j;
            byte ulMessageSize = 0;

            Helper.APCIDEBUG("[" + (mailboxId.HasValue ? mailboxId.Value.ToString() : "No Value") + "]" + "OUT: - PutMessage ulCount:" + ulCount + " Queue count:" + (Queue != null ? Queue.Count.ToString() : "No Queue"));

            try
            {
                InMessage = new J1587ReceiveMessage(RealInMessage);

                // Nothing is wanted, so the frame is dropped before parsing; a PID 192 part
                // arriving now is not saved either.
                if (ulCount == 0)
                {
                    return;
                }

                // Raw mode queues the whole frame. With filters present, only frames with a good
                // checksum and a matching sender MID are taken, and the first matching filter
                // wins. With no filters every frame is taken, even one with a bad checksum.
                if (bRawMailBox)
                {
                    if (uchNumberOfFilters != 0)
                    {
                        if (InMessage.CsOk == 0)
                        {
                            return;
                        }

                        for (i = 0; i < uchNumberOfFilters; i++)
                        {
                            if (Filters[i].SendMID == 9999 || Filters[i].SendMID == InMessage.Message[0])
                            {
                                Queue.Enqueue(InMessage);
                                ulCount--;
                                if (hSemaphore != null)
                                {
                                    hSemaphore.Release();
                                }

                                return;
                            }
                        }

                        return;
                    }
                    else
                    {
                        Queue.Enqueue(InMessage);
                        ulCount--;
                        if (hSemaphore != null)
                        {
                            hSemaphore.Release();
                        }

                        return;
                    }
                }

                //Is it worth lookin for a match!
                if (uchNumberOfFilters == 0 || InMessage.CsOk == 0)
                {
                    return;
                }

                // Drops the trailing checksum byte from the length so the parameter walk never
                // reads it.
                InMessage.Length = (byte)(InMessage.Length - 1);

                // i indexes the current parameter's PID, starting after the MID, and j counts the
                // bytes from i to the end of the data. A parameter needs at least a PID and one
                // byte, hence the loop test j >= 2.
                i = 1;
                j = (byte)(InMessage.Length - 1);

                while (j >= 2)
                {
                    // Example: the data 128, 84, 32, 190, 16, 39 (Length 6 after the checksum)
                    // starts with i 1 and j 5. PID 84 takes 2 bytes and becomes 128, 84, 32; PID
                    // 190 takes 3 bytes and becomes 128, 190, 16, 39; j is then 0 and the walk
                    // ends.
                    if (InMessage.Message[i] < PID_128)
                    {
                        ulMessageSize = 2;
                    }
                    else if (InMessage.Message[i] < PID_192)
                    {
                        ulMessageSize = 3;
                    }
                    else if (InMessage.Message[i] < PID_254)
                    {
                        // Variable-length band: the byte after the PID counts the data bytes, so
                        // the parameter spans count + 2 bytes. A count of 254 or 255 is used as
                        // the size unchanged.
                        ulMessageSize = InMessage.Message[i + 1];

                        if (ulMessageSize < PID_254)
                        {
                            ulMessageSize = (byte)(ulMessageSize + 2);
                        }
                    }
                    else if (InMessage.Message[i] == PID_254)
                    {
                        // PID 254 takes all remaining bytes as one parameter; on a page-2 frame
                        // the whole frame is dropped instead.
                        if (InMessage.Message[1] == PID_255)
                        {
                            return;
                        }

                        ulMessageSize = j;
                    }
                    else if (InMessage.Message[i] == PID_255 && i != 1)
                    {
                        // PID 255 is accepted only directly after the MID, where it marks the
                        // frame as page 2; anywhere else it ends processing of the frame.
                        return;
                    }

                    // The page-2 marker itself is skipped, not emitted; the later parameters carry
                    // it in their output copies.
                    if (InMessage.Message[i] == PID_255)
                    {
                        i++;
                        j--;
                    }
                    else
                    {
                        if (InMessage.Message[1] == PID_255)
                        {
                            // A parameter running past the data end ends the frame, and parameters
                            // already handed on stay delivered.
                            if (i + ulMessageSize > InMessage.Length)
                            {
                                return;
                            }

                            // Page-2 output is MID, 255, then the parameter bytes, two bytes more
                            // than the parameter; the plain form below holds MID and parameter
                            // only.
                            TempMessage = new J1587ReceiveMessage(new byte[ulMessageSize + 2], (byte)(ulMessageSize + 2), InMessage.TimeStamp, 1);

                            TempMessage.Message[0] = InMessage.Message[0];
                            TempMessage.Message[1] = InMessage.Message[1];

                            Array.Copy(InMessage.Message, i, TempMessage.Message, 2, ulMessageSize);

                            // PID 192 parts go to reassembly instead of the filters; the finished
                            // message is filtered later as a whole.
                            if (InMessage.Message[i] == PID_192)
                            {
                                Save192MessagePart(TempMessage);
                            }
                            else
                            {
                                InsertMessagePage2(TempMessage);
                            }

                            // j stays equal to Length - i, and the bounds check above keeps it
                            // from dropping below zero in byte arithmetic.
                            i = (byte)(i + ulMessageSize);
                            j = (byte)(j - ulMessageSize);
                        }
                        else
                        {
                            if (i + ulMessageSize > InMessage.Length)
                            {
                                return;
                            }

                            TempMessage = new J1587ReceiveMessage(new byte[ulMessageSize + 1], (byte)(ulMessageSize + 1), InMessage.TimeStamp, 1);

                            TempMessage.Message[0] = InMessage.Message[0];

                            Array.Copy(InMessage.Message, i, TempMessage.Message, 1, ulMessageSize);

                            if (InMessage.Message[i] == PID_192)
                            {
                                Save192MessagePart(TempMessage);
                            }
                            else
                            {
                                InsertMessage(TempMessage);
                            }

                            i = (byte)(i + ulMessageSize);
                            j = (byte)(j - ulMessageSize);
                        }
                    }
                }

                // At most one reassembled transfer is collected per frame. It is fed back through
                // PutMessage as a new frame. Length is first raised by one because PutMessage
                // drops a trailing checksum byte, and the saved message was marked CsOk 1 so that
                // it passes the checksum test.
                if (GetComplete192Message(out TempMessage))
                {
                    TempMessage.Length++;

                    PutMessage(TempMessage);
                }
                return;
            }
            catch (Exception)
            {
                MyLog.InsertInternalError("M4001 C0001");
            }
            finally
            {
                Helper.APCIDEBUG("[" + (mailboxId.HasValue ? mailboxId.Value.ToString() : "No Value") + "]" + "OUT: - PutMessage ulCount:" + ulCount + " Queue count:" + (Queue != null ? Queue.Count.ToString() : "No Queue"));
            }
        }

        /// <summary>
        /// Collects one part of a PID 192 transfer, laid out as MID, an optional 255, 192, a count
        /// n, the PPID, a part byte, then n - 2 bytes. The part byte's low nibble is this part's
        /// number and its high nibble the last part's number. Part 0 starts a fresh message for
        /// this MID; each later part must follow the previous number and repeat the same PPID and
        /// page, or the transfer is abandoned.
        /// </summary>
        public void Save192MessagePart(J1587ReceiveMessage TempMessage)
        {
            byte uchSentMID;
            byte uchPPID;
            byte uchPartNo;
            byte uchNoOfPart;
            byte uchOffset = 0;

            Helper.APCIDEBUG("[" + mailboxId + "]" + "IN - Save192MessagePart: ulCount: " + ulCount + " Queue count:" + Queue.Count);

            try
            {
                uchSentMID = TempMessage.Message[0];

                // uchOffset shifts every index by one for page-2 parts, which carry 255 after the
                // MID.
                if (TempMessage.Message[1] == PID_255)
                {
                    uchOffset = 1;
                }
                else
                {
                    uchOffset = 0;
                }

                uchPPID = TempMessage.Message[3 + uchOffset];
                uchPartNo = (byte)(TempMessage.Message[(4 + uchOffset)] & 0x0F);
                uchNoOfPart = (byte)((TempMessage.Message[(4 + uchOffset)] & 0xF0) >> 4);

                if (uchPartNo == 0)
                {
                    if (Saved192Message[uchSentMID] == null)
                    {
                        Saved192Message[uchSentMID] = new J1587ReceiveMessage();
                    }

                    // Part 0 overwrites any unfinished transfer from this MID. The rebuilt message
                    // starts with MID, PPID, or on page 2 with MID, 255, PPID.
                    Saved192Message[uchSentMID].Message[0] = uchSentMID;

                    if (uchOffset == 0)
                    {
                        Saved192Message[uchSentMID].Message[1] = uchPPID;
                    }
                    else
                    {
                        Saved192Message[uchSentMID].Message[1] = PID_255;
                        Saved192Message[uchSentMID].Message[2] = uchPPID;
                    }

                    // For PPID 254 on page 1, the total count at index 5 is left out, so the
                    // rebuilt message is MID, 254, data. Otherwise the count byte is copied along
                    // with the data, so the result reads as an ordinary variable-length parameter.
                    if (uchPPID == PID_254 && uchOffset == 0)
                    {
                        Array.Copy(TempMessage.Message, 6, Saved192Message[uchSentMID].Message, 2, TempMessage.Message[2] - 3);
                    }
                    else
                    {
                        Array.Copy(TempMessage.Message, 5 + uchOffset, Saved192Message[uchSentMID].Message, 2 + uchOffset, TempMessage.Message[2 + uchOffset] - 2);
                    }

                    // TotalLength is what the rebuilt message must hold after its MID, optional
                    // 255 and PPID: for PPID 254 on page 1 just the data count, otherwise the
                    // count plus its own byte.
                    if (uchPPID == PID_254 && uchOffset == 0)
                    {
                        Saved192uchTotalLength[uchSentMID] = TempMessage.Message[5];
                        Saved192Message[uchSentMID].Length = (byte)(TempMessage.Message[2] - 1);
                    }
                    else
                    {
                        Saved192uchTotalLength[uchSentMID] = (byte)(TempMessage.Message[5 + uchOffset] + 1);
                        Saved192Message[uchSentMID].Length = (byte)(TempMessage.Message[2 + uchOffset] + uchOffset);
                    }

                    Saved192uchPartNumber[uchSentMID] = uchPartNo;

                    Saved192Message[uchSentMID].TimeStamp = TempMessage.TimeStamp;
                    Saved192Message[uchSentMID].CsOk = 1;
                }
                else//handle the next part
                {
                    // A part out of sequence is refused and abandons the transfer until the next
                    // part 0. This includes any part after an abandoned or finished transfer: the
                    // stored number is then 255, so 256 would be expected.
                    if (uchPartNo != (Saved192uchPartNumber[uchSentMID] + 1))
                    {
                        Saved192uchPartNumber[uchSentMID] = PID_255;
                        return;
                    }

                    // The page and PPID must match those recorded by part 0.
                    if (Saved192Message[uchSentMID].Message[1] == PID_255)
                    {
                        if (uchOffset == 0 || uchPPID != Saved192Message[uchSentMID].Message[2])
                        {
                            Saved192uchPartNumber[uchSentMID] = PID_255;
                            return;
                        }
                    }
                    else
                    {
                        if (uchOffset == 1 || uchPPID != Saved192Message[uchSentMID].Message[1])
                        {
                            Saved192uchPartNumber[uchSentMID] = PID_255;
                            return;
                        }
                    }

                    // Appends the part's n - 2 data bytes at the current end of the rebuilt
                    // message.
                    Array.Copy(TempMessage.Message, 5 + uchOffset, Saved192Message[uchSentMID].Message, Saved192Message[uchSentMID].Length, TempMessage.Message[2 + uchOffset] - 2);
                    Saved192Message[uchSentMID].Length = (byte)(Saved192Message[uchSentMID].Length + TempMessage.Message[2 + uchOffset] - 2);
                    Saved192uchPartNumber[uchSentMID] = uchPartNo;

                    // After the announced last part the transfer ends either way. It is recorded
                    // as complete only if the byte count matches; otherwise it is dropped.
                    if (uchPartNo == uchNoOfPart)
                    {
                        // Example on page 1: a count byte of 5 sets TotalLength 6. Part 0 brings
                        // the count and two bytes (Length 5), part 1 two more (7) and part 2 one
                        // more (8). Since 8 - 2 = 6, the transfer is complete.
                        if (Saved192uchTotalLength[uchSentMID] == Saved192Message[uchSentMID].Length - (2 + uchOffset))
                        {
                            // Overwrites any earlier completed transfer that PutMessage has not
                            // collected yet.
                            Saved192sMID = uchSentMID;
                        }

                        Saved192uchPartNumber[uchSentMID] = PID_255;
                    }
                }
            }
            catch
            {
                MyLog.InsertInternalError("M4002 C0001");
            }
            finally
            {
                Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - Save192MessagePart: ulCount: " + ulCount + " Queue count:" + Queue.Count);
            }
        }

        /// <summary>
        /// Hands out the transfer recorded by Save192MessagePart as a new message built from the
        /// saved one, then clears the record so each completed transfer is returned only once.
        /// Returns false and null when there is none.
        /// </summary>
        public bool GetComplete192Message(out J1587ReceiveMessage TempMessage)
        {
            Helper.APCIDEBUG("[" + mailboxId + "]" + "I - GetComplete192Message: ulCount: " + ulCount + " Queue count:" + Queue.Count);
            try
            {
                if (Saved192sMID != 9999)
                {
                    TempMessage = new J1587ReceiveMessage(Saved192Message[Saved192sMID]);
                    Saved192sMID = 9999;
                    return true;
                }
                else
                {
                    TempMessage = null;
                    return false;
                }
            }
            catch
            {
                MyLog.InsertInternalError("M4003 C0001");
                TempMessage = null;
                return false;
            }
            finally
            {
                Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - GetComplete192Message: ulCount: " + ulCount + " Queue count:" + Queue.Count);
            }
        }

        /// <summary>
        /// Filters one parameter split out by PutMessage (MID, then the parameter bytes) and queues
        /// it if any filter matches, using one unit of ulCount. PID 254 messages are read as MID,
        /// 254, receiving MID, count, PCMD, data.
        /// </summary>
        public void InsertMessage(J1587ReceiveMessage Message)
        {
            byte uchDataLocation;
            byte uchMessageSize;
            byte uchDestPpid;
            J1587ReceiveMessage MessageToClient;

            Helper.APCIDEBUG("[" + mailboxId + "]" + "In - InsertMessage: ulCount: " + ulCount + " Queue count:" + Queue.Count);//this is spammy, use only if you need it!

            try
            {
                if (Message.Message[1] == PID_254)
                {
                    // The count at index 3 should equal the number of bytes after it. When it does
                    // not, only filters whose PCMD is the wildcard can take the message, and it is
                    // queued whole.
                    if (Message.Message[3] != (Message.Length - 4))
                    {
                        //The message didn't have correct length and is discarded
                        if (ulCount == 0)
                        {
                            //Return if the mailbox don't want any data
                            return;
                        }

                        for (int i = 0; i < uchNumberOfFilters; i++)
                        {
                            if (Filters[i].PCMD == 9999)
                            {
                                if (Filters[i].SendMID == 9999 || Filters[i].SendMID == Message.Message[0])
                                {
                                    if (Filters[i].PID == 9999 || Filters[i].PID == Message.Message[1])
                                    {
                                        if (Filters[i].RecMID == 9999 || Filters[i].RecMID == Message.Message[2])
                                        {
                                            Queue.Enqueue(Message);
                                            ulCount--;
                                            if (hSemaphore != null)
                                            {
                                                hSemaphore.Release();
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                        Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage Discard message inccorect length - 829 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                        return;
                    }
                    else
                    {
                        // A correctly counted message needs at least a PCMD byte at index 4.
                        if (Message.Length < 5)
                        {
                            Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage Discard the message is to short : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                            return;
                        }

                        // For these eight PCMD values, the data after index 4 is a list of
                        // parameters, walked the way PutMessage walks a frame, and each parameter
                        // is filtered and queued as its own message. Any other PCMD is matched on
                        // the header and queued whole.
                        if (Message.Message[4] == 0xD4 || Message.Message[4] == 0xD3 ||
                            Message.Message[4] == 0xD2 || Message.Message[4] == 0xDE ||
                            Message.Message[4] == 0xF5 || Message.Message[4] == 0xF6 ||
                           Message.Message[4] == 0xF7 || Message.Message[4] == 0xF8)
                        {
                            uchDataLocation = 5;
                            uchMessageSize = (byte)(Message.Length - 5);
                            // uchMessageSize counts the bytes left from uchDataLocation. Sizes
                            // follow the same PID bands as PutMessage, but PIDs 192, 254 and 255
                            // end the walk.
                            while (uchMessageSize >= 2)
                            {
                                if (Message.Message[uchDataLocation] < PID_128)
                                {
                                    uchDestPpid = 2;
                                }
                                else if (Message.Message[uchDataLocation] < PID_192)
                                {
                                    uchDestPpid = 3;
                                }
                                else if (Message.Message[uchDataLocation] == PID_192)
                                {
                                    Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage  - Discard the message if this is PPID 192 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                                    return;//Should not be here
                                }
                                else if (Message.Message[uchDataLocation] < PID_254)
                                {
                                    if (Message.Message[(uchDataLocation + 1)] + 2 > PID_255)
                                    {
                                        //The PPID cannot fit in the message, the rest of the message is discarded
                                        return;
                                    }
                                    uchDestPpid = (byte)(Message.Message[(uchDataLocation + 1)] + 2);
                                }
                                else
                                {
                                    Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage throw away PPID 254 and 255 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                                    //PPID 254 and 255 is not supported
                                    return;//Should not be here
                                }

                                // A parameter running past the end stops the walk; parameters
                                // already queued stay queued.
                                if ((uchDataLocation + uchDestPpid) > Message.Length)
                                {
                                    Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage  - Discard the message if the length is incorrect -  882 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                                    //If the length of the PPID is greater than the Length, the rest of the message is discarded
                                    return;
                                }
                                else
                                {
                                    // Checked for every parameter, since each queued parameter
                                    // uses up one unit of ulCount.
                                    if (ulCount == 0)
                                    {
                                        Helper.APCIDEBUG("[" + mailboxId + "]" + "OUT - InsertMessage  - Return if the mailbox does not want any data : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                                        //Return if the mailbox does not want any data
                                        return;
                                    }

                                    for (int i = 0; i < uchNumberOfFilters; i++)
                                    {
                                        if (Filters[i].SendMID == 9999 || Filters[i].SendMID == Message.Message[0])
                                        {
                                            if (Filters[i].PID == 9999 || Filters[i].PID == Message.Message[1])
                                            {
                                                if (Filters[i].RecMID == 9999 || Filters[i].RecMID == Message.Message[2])
                                                {
                                                    if (Filters[i].PCMD == 9999 || Filters[i].PCMD == Message.Message[4])
                                                    {
                                                        byte uchPage;
                                                        ushort usPpid;

                                                        // The filter's PPID numbers parameters across all
                                                        // eight pages: each block of 256 maps to one page
                                                        // byte plus an offset within it. For example, PPID
                                                        // 300 becomes 44 on page 0xD3 and matches only
                                                        // parameter 44 in a message whose PCMD is 0xD3.
                                                        // Values above 2047 other than 9999 skip this
                                                        // filter.
                                                        if (Filters[i].PPID <= 255)
                                                        {
                                                            usPpid = Filters[i].PPID;
                                                            uchPage = 0xD4;
                                                        }
                                                        else if (Filters[i].PPID <= 511)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 256);
                                                            uchPage = 0xD3;
                                                        }
                                                        else if (Filters[i].PPID <= 767)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 512);
                                                            uchPage = 0xD2;
                                                        }
                                                        else if (Filters[i].PPID <= 1023)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 768);
                                                            uchPage = 0xDE;
                                                        }
                                                        else if (Filters[i].PPID <= 1279)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 1024);
                                                            uchPage = 0xF5;
                                                        }
                                                        else if (Filters[i].PPID <= 1535)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 1280);
                                                            uchPage = 0xF6;
                                                        }
                                                        else if (Filters[i].PPID <= 1791)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 1536);
                                                            uchPage = 0xF7;
                                                        }
                                                        else if (Filters[i].PPID <= 2047)
                                                        {
                                                            usPpid = (ushort)(Filters[i].PPID - 1792);
                                                            uchPage = 0xF8;
                                                        }
                                                        else
                                                        {
                                                            if (Filters[i].PPID != 9999)
                                                            {
                                                                continue; //continues with next filter
                                                            }
                                                            else
                                                            {
                                                                usPpid = 9999;
                                                                uchPage = 0;
                                                            }
                                                        }

                                                        // A wildcard PPID matches any parameter; otherwise
                                                        // both the offset and the page must match, since &&
                                                        // binds tighter than ||.
                                                        if (usPpid == 9999 || usPpid == Message.Message[uchDataLocation] && uchPage == Message.Message[4])
                                                        {
                                                            // The output is the five header bytes followed by
                                                            // the parameter bytes, with the count at index 3
                                                            // reset to cover PCMD plus this parameter. For
                                                            // example, a 2-byte parameter gives count 3 and a
                                                            // 7-byte message.
                                                            MessageToClient = new J1587ReceiveMessage(new byte[uchDestPpid + 5], (byte)(uchDestPpid + 5), Message.TimeStamp, 1);
                                                            Array.Copy(Message.Message, MessageToClient.Message, 5);
                                                            MessageToClient.Message[3] = (byte)(uchDestPpid + 1);
                                                            Array.Copy(Message.Message, uchDataLocation, MessageToClient.Message, 5, uchDestPpid);

                                                            Queue.Enqueue(MessageToClient);
                                                            ulCount--;
                                                            if (hSemaphore != null)
                                                            {
                                                                hSemaphore.Release();
                                                            }
                                                            // Stops at the first matching filter so a parameter
                                                            // is queued at most once; the walk then moves to the
                                                            // next parameter.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                uchDataLocation = (byte)(uchDataLocation + uchDestPpid);
                                uchMessageSize = (byte)(uchMessageSize - uchDestPpid);
                            }
                            Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - InsertMessage  - No Filter match 1013 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                            return;
                        }
                        else
                        {
                            if (ulCount == 0)
                            {
                                //Return if the mailbox doesn't want any data
                                return;
                            }

                            // Here all four header fields must match, and the message is queued
                            // whole.
                            for (int i = 0; i < uchNumberOfFilters; i++)
                            {
                                if (Filters[i].SendMID == 9999 || Filters[i].SendMID == Message.Message[0])
                                {
                                    if (Filters[i].PID == 9999 || Filters[i].PID == Message.Message[1])
                                    {
                                        if (Filters[i].RecMID == 9999 || Filters[i].RecMID == Message.Message[2])
                                        {
                                            if (Filters[i].PCMD == 9999 || Filters[i].PCMD == Message.Message[4])
                                            {
                                                Queue.Enqueue(Message);
                                                ulCount--;
                                                if (hSemaphore != null)
                                                {
                                                    hSemaphore.Release();
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - InsertMessage  - No Filter match 1051 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                            return;
                        }
                    }
                }
                else
                {
                    if (ulCount == 0)
                    {
                        //Return if the mailbox don't want any data
                        return;
                    }

                    // For PIDs other than 254 only the sending MID and the PID are compared;
                    // RecMID, PCMD and PPID are ignored.
                    for (int i = 0; i < uchNumberOfFilters; i++)
                    {
                        if (Filters[i].SendMID == 9999 || Filters[i].SendMID == Message.Message[0])
                        {
                            if (Filters[i].PID == 9999 || Filters[i].PID == Message.Message[1])
                            {
                                Queue.Enqueue(Message);
                                ulCount--;
                                if (hSemaphore != null)
                                {
                                    hSemaphore.Release();
                                }
                                return;
                            }
                        }
                    }
                    Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - InsertMessage  - No Filter match 1082 : ulCount: " + ulCount + " Queue count:" + Queue.Count);
                    return;
                }
            }
            catch
            {
                MyLog.InsertInternalError("M4004 C0001");
                Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - InsertMessage  - Some strange error  : ulCount: " + ulCount + " Queue count:" + Queue.Count);
            }
            finally
            {
                Helper.APCIDEBUG("[" + mailboxId + "]" + "Out - InsertMessage: ulCount: " + ulCount + " Queue count:" + Queue.Count);//this is spammy, use only if you need it!
            }
        }

        /// <summary>
        /// Filters a page-2 parameter laid out as MID, 255, PID, data. Only filters whose PID is
        /// above 255 take part: PID 256 + x matches x at index 2, and the wildcard 9999 matches any
        /// page-2 parameter. For example, filter PID 300 matches page-2 PID 44. Exceptions are
        /// logged with a fixed code.
        /// </summary>
        public void InsertMessagePage2(J1587ReceiveMessage Message)
        {
            try
            {
                if (ulCount == 0)
                {
                    return;
                }

                for (int i = 0; i < uchNumberOfFilters; i++)
                {
                    if (Filters[i].SendMID == 9999 || Filters[i].SendMID == Message.Message[0])
                    {
                        if (Filters[i].PID > 255)
                        {
                            if (Filters[i].PID == 9999 || (Filters[i].PID - 256) == Message.Message[2])
                            {
                                Queue.Enqueue(Message);
                                ulCount--;
                                if (hSemaphore != null)
                                {
                                    hSemaphore.Release();
                                }

                                return;
                            }
                        }
                    }
                }

                return;
            }
            catch
            {
                MyLog.InsertInternalError("M4011 C0001");
            }
        }
        #endregion
    }
}
