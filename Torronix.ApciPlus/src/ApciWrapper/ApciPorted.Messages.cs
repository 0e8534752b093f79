/*
 * The IApci entries for raw J1587 traffic: sending a message, a request with its reply, and the
 * mailboxes an application reads received messages from. They work on the open port's own send,
 * send-receive and mailbox functions, and like the bus methods of ApciPorted they return
 * PortAlreadyClosed while no port is open. Also the IApci entries that the managed driver has no
 * counterpart for (opening over a serial port or by adapter id and driver path, trip and SAS data
 * reset, fingerprint date and blocking time): they answer ERR_FCT_NOT_SUPPORTED.
 */
using System;
using System.Text;
using System.Threading;
using Torronix.ApciPlus.ApciWrapper.Communication;

namespace Torronix.ApciPlus.ApciWrapper
{
    internal partial class ApciPorted
    {
        /// <summary>
        /// MailboxNumber of a message that arms no mailbox when it is sent.
        /// </summary>
        private const byte NoMailbox = 255;

        #region APCISendMessage

        /// <summary>
        /// Sends the first uchInDataLength bytes of puchInData ulTimesToSend times (at least once),
        /// ulTransmissionUpdatePeriod milliseconds apart. The first failing send ends it with its
        /// code.
        /// </summary>
        public ApciDef.ReturnCode APCISendMessage(byte[] puchInData, byte uchInDataLength, byte uchPriority, uint ulTimesToSend,
                                                  uint ulTransmissionUpdatePeriod, ref ApciDef.ComProps comProps)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            var message = CreateSendMessage(puchInData, uchInDataLength, uchPriority);
            message.MailboxNumber = NoMailbox;

            for (uint i = 0; i == 0 || i < ulTimesToSend; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep((int)ulTransmissionUpdatePeriod);
                }

                var ret = MyPort.SetSendTimeout(message, comProps.sendTimeout);
                if (ret == ApciDef.ReturnCode.NO_ERRORS)
                {
                    ret = MyPort.SendMessage(message);
                }
                if (ret != ApciDef.ReturnCode.NO_ERRORS)
                {
                    return ret;
                }
            }

            return ApciDef.ReturnCode.NoError;
        }

        #endregion

        #region APCISendReceive

        /// <summary>
        /// Sends the message and waits for the first reply that passes one of the filters, trying
        /// again on a timeout up to numberOfRetries times. The reply is copied into puchOutData,
        /// at most puchOutDataLength bytes, and puchOutDataLength is set to the number copied.
        /// </summary>
        public ApciDef.ReturnCode APCISendReceive(MailboxFilter.mailboxFilter[] pFilter, byte uchNumberOfFilters, byte[] puchInData,
                                                  byte uchInDataLength, byte uchPriority, ref ApciDef.ComProps comProps,
                                                  byte[] puchOutData, ref byte puchOutDataLength)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            var filters = new MailboxFilter[uchNumberOfFilters];
            for (var i = 0; i < uchNumberOfFilters; i++)
            {
                filters[i] = new MailboxFilter(pFilter[i].wSendMID, pFilter[i].wPID, pFilter[i].wRecMID, pFilter[i].wPCMD, pFilter[i].wPPID);
            }

            var message = CreateSendMessage(puchInData, uchInDataLength, uchPriority);
            J1587ReceiveMessage reply = null;
            var ret = ApciDef.ReturnCode.ERR_FUNCTION_TIMEOUT;
            for (var attempt = 0; ret == ApciDef.ReturnCode.ERR_FUNCTION_TIMEOUT && (attempt == 0 || attempt < comProps.numberOfRetries); attempt++)
            {
                ret = MyPort.SendReceive(message, comProps.sendTimeout, filters, uchNumberOfFilters, comProps.receiveTimeout, out reply);
            }

            if (ret != ApciDef.ReturnCode.NO_ERRORS)
            {
                return ret;
            }

            var length = Math.Min(reply.Length, Math.Min(puchOutDataLength, puchOutData.Length));
            Array.Copy(reply.Message, puchOutData, length);
            puchOutDataLength = (byte)length;
            return ApciDef.ReturnCode.NoError;
        }

        #endregion

        #region Mailboxes

        /// <summary>
        /// Creates a mailbox for up to maxNoOfMessages received messages; a raw mailbox (rawMailbox
        /// not 0) queues whole frames instead of one entry per parameter.
        /// </summary>
        public ApciDef.ReturnCode APCICreateMailbox(uint maxNoOfMessages, byte rawMailbox, out byte mailbox)
        {
            mailbox = 0;
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            switch (MyPort.MailboxCreate(null, maxNoOfMessages, rawMailbox != 0, out mailbox))
            {
                case 0:
                    return ApciDef.ReturnCode.NoError;
                case 1:
                    // Every mailbox is in use.
                    return ApciDef.ReturnCode.NotEnoughMemory;
                default:
                    return ApciDef.ReturnCode.InvalidParam;
            }
        }

        public ApciDef.ReturnCode APCIDeleteMailbox(byte mailbox)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            return MyPort.MailBoxDelete(mailbox) == 0 ? ApciDef.ReturnCode.NoError : ApciDef.ReturnCode.InvalidParam;
        }

        public ApciDef.ReturnCode APCIAddMailboxFilter(byte uchMailbox, ref MailboxFilter.mailboxFilter pFilter)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            var filter = new MailboxFilter(pFilter.wSendMID, pFilter.wPID, pFilter.wRecMID, pFilter.wPCMD, pFilter.wPPID);
            return MyPort.MailBoxAddFilter(uchMailbox, filter) == 0 ? ApciDef.ReturnCode.NoError : ApciDef.ReturnCode.InvalidParam;
        }

        public ApciDef.ReturnCode APCIClearMailboxFilters(byte mailbox)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            return MyPort.MailBoxClearFilters(mailbox) == 0 ? ApciDef.ReturnCode.NoError : ApciDef.ReturnCode.InvalidParam;
        }

        /// <summary>
        /// Takes the oldest message of the mailbox into message (at most its length in bytes). An
        /// empty mailbox gives IgnrInvalidMidFile, the mailbox-empty answer of the driver.
        /// </summary>
        public ApciDef.ReturnCode APCIGetNextMessage(byte mailbox, byte[] message, out byte length, out uint time, out byte csOk)
        {
            length = 0;
            time = 0;
            csOk = 0;
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            switch (MyPort.MailboxGetNextMessage(mailbox, out J1587ReceiveMessage received))
            {
                case 0:
                    var copied = Math.Min(received.Length, message.Length);
                    Array.Copy(received.Message, message, copied);
                    length = (byte)copied;
                    time = received.TimeStamp;
                    csOk = received.CsOk;
                    return ApciDef.ReturnCode.NoError;
                case 1:
                    return ApciDef.ReturnCode.IgnrInvalidMidFile;
                default:
                    return ApciDef.ReturnCode.InvalidParam;
            }
        }

        /// <summary>
        /// Sets how many more messages the mailbox takes in.
        /// </summary>
        public ApciDef.ReturnCode APCISetMailboxCount(byte mailbox, uint count)
        {
            if (MyPort == null)
            {
                return ApciDef.ReturnCode.PortAlreadyClosed;
            }

            return MyPort.MailboxSetCount(mailbox, count) == 0 ? ApciDef.ReturnCode.NoError : ApciDef.ReturnCode.InvalidParam;
        }

        #endregion

        #region Entries without a managed counterpart

        /// <summary>
        /// The managed driver opens an RP1210 connection only (APCIUseRp1210CommunicationEx with a
        /// connection); there is no serial port adapter.
        /// </summary>
        public ApciDef.ReturnCode APCIOpenCommunication(string comPort, string system, uint[] password, StringBuilder dllVersion)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        /// <summary>
        /// The managed driver is opened with a connection object, not with an adapter id and the
        /// path of an RP1210 driver.
        /// </summary>
        public ApciDef.ReturnCode APCIUseRp1210CommunicationEx(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                                                               uint[] password, StringBuilder apciDllVersion, StringBuilder rp1210DllVersion,
                                                               StringBuilder rp1210ApiVersion, StringBuilder currentFwVersion, StringBuilder recommendedFwVersion,
                                                               short clientId, ApciDef.Rp1210ConnectionCallbackDelegate msgCallback, int dsrHandling)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        public ApciDef.ReturnCode APCIUseRp1210Communication(int adapterId, string protocol, int timestampWeight, string dllPath, string additional,
                                                             uint[] password, StringBuilder tmpApciDllVersion, StringBuilder tmpRp1210DllVersion,
                                                             StringBuilder tmpRp1210ApiVersion, StringBuilder tmpCurrentFwVersion, StringBuilder tmpRecommendedFwVersion,
                                                             short clientId, ApciDef.Rp1210ConnectionCallbackDelegate statusCallback)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        public ApciDef.ReturnCode APCIResetTripData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        public ApciDef.ReturnCode APCIResetSASData(byte mid, ref ApciDef.ComProps comProps, byte type, byte number)
        {
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        public ApciDef.ReturnCode APCIGetFingerprintDateAndBlockingtime(byte uchMid, byte uchType, byte uchId, ref ApciDef.ComProps pComStruct,
                                                                        out ApciDef.Fingerprint pFingerPrint, out byte puchBlockingTime, out byte puchResponseCode)
        {
            pFingerPrint = null;
            puchBlockingTime = 0;
            puchResponseCode = 0;
            return ApciDef.ReturnCode.ERR_FCT_NOT_SUPPORTED;
        }

        #endregion

        private static J1587SendMessage CreateSendMessage(byte[] puchInData, byte uchInDataLength, byte uchPriority)
        {
            var data = new byte[uchInDataLength];
            Array.Copy(puchInData, data, uchInDataLength);
            return new J1587SendMessage(data, uchPriority);
        }
    }
}
