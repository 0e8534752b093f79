/*
 * Wraps an APCI communication service for one connection. Create checks class authorization, and
 * the constructor asks CommunicationBroker for the service that belongs to the connection. Each
 * send or mailbox call first confirms that a service exists, then hands raw message bytes,
 * priority and a ComProps struct to that service. CommunicationProperties keeps the timeouts and
 * retry count inside that struct, so the service reads and writes the caller's settings in place.
 */
using System.Linq;
using Torronix.ApciPlus.ApciWrapper.Communication;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Tools;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    public class ApciSendReceive
    {
        readonly Connection connection;
        private IApciService apciService;

        /// <summary>
        /// The constructor is private, so outside code goes through here and the authorization
        /// check always runs first.
        /// </summary>
        public static ApciSendReceive Create(Connection connection)
        {
            ApiAuthorizer.Authorize(ClassAuthorization.ApciSendReceive);
            return new ApciSendReceive(connection);
        }

        ApciSendReceive(Connection connection)
        {
            this.connection = connection;
            // The broker may return null; CheckApci then turns every later call into an
            // InvalidOperationException instead of a null dereference.
            apciService = CommunicationBroker.Instance.GetApciCommunication(connection);
        }

        public byte[] SendReceive(J1587SendMessage sendmessage, MailboxFilter[] filters, CommunicationProperties comProps)
        {
            CheckApci();
            // Only the first message byte is checked. An empty MessageData throws
            // IndexOutOfRangeException here, before any authorization or send.
            if (sendmessage.MessageData[0] == 172)
            {
                ApiAuthorizer.Authorize(MethodAuthorization.SendAsMid172);
            }
            // The public filter wrappers are unwrapped into their raw structs. A null filters
            // array makes Select throw ArgumentNullException.
            MailboxFilter.mailboxFilter[] ap_filter = filters.Select(f =>f.filter).ToArray();
            // The ComProps struct is passed by ref, so the service works on the struct held inside
            // the caller's CommunicationProperties object, not on a copy.
            return apciService.SendReceive(ap_filter, sendmessage.MessageData, sendmessage.Priority, ref comProps.comStruct);
        }

        public IMailbox CreateMailbox(uint size, bool rawMailbox)
        {
            CheckApci();
            return new MailboxWrapped(size, rawMailbox, apciService);
        }

        public void SendMessage(J1587SendMessage sendmessage, uint numberOfTimesToSend, uint transmissionUpdatePeriod, CommunicationProperties comProps)
        {
            CheckApci();
            if (sendmessage.MessageData[0] == 172)
            {
                ApiAuthorizer.Authorize(MethodAuthorization.SendAsMid172);
            }

            apciService.SendMessage(sendmessage.MessageData, sendmessage.Priority, numberOfTimesToSend, transmissionUpdatePeriod, ref comProps.comStruct);
        }

        void CheckApci()
        {
            if (apciService == null)
            {
                throw new System.InvalidOperationException("There is no connection to APCI.");
            }
        }

    }
    public class  CommunicationProperties
    {
        /// <summary>
        /// Kept as a struct field rather than behind a property, so callers can pass it with ref.
        /// </summary>
        internal ApciDef.ComProps comStruct;

        public CommunicationProperties(uint sendTimeout, uint receiveTimeout, byte numberOfRetries)
        {
            comStruct.numberOfRetries = numberOfRetries;
            comStruct.receiveTimeout = receiveTimeout;
            comStruct.sendTimeout = sendTimeout;
        }
   
        public uint SendTimeout
        {
            get { return comStruct.sendTimeout; }
            set { comStruct.sendTimeout = value; }
        }

        public uint ReceiveTimeout
        {
            get { return comStruct.receiveTimeout; }
            set { comStruct.receiveTimeout = value; }
        }

        public byte NumberOfRetries
        {
            get { return comStruct.numberOfRetries; }
            set { comStruct.numberOfRetries = value; }
        }

    }
}
