/*
 * Presents the IMailbox interface over a mailbox kept by an IApciService, which does the filtering
 * and queuing itself. The constructor creates the service-side mailbox and sets its count to
 * uint.MaxValue, so it accepts messages at once. Dispose clears the stored id before deleting the
 * mailbox, so deletion happens only once; after that, reads return null and the other forwarding
 * calls do nothing. Members that belong to local frame handling throw NotSupportedException.
 */
using System;

namespace Torronix.ApciPlus.ApciWrapper.Communication
{
    internal class MailboxWrapped : IMailbox, IDisposable
    {
        #region Fields

        private readonly IApciService apciService;

        private byte? mailboxId;

        #endregion

        #region Constructor

        internal MailboxWrapped(uint size, bool raw, IApciService apciService)
        {
            if (apciService == null)
            {
                // A null service is refused before any mailbox is created.
                throw new ArgumentException("apciService must have a value.", nameof(apciService));
            }

            this.apciService = apciService;

            byte id = 0;

            id = this.apciService.CreateMailbox(size, raw ? (byte)1 : (byte)0);

            mailboxId = id;

            this.apciService.SetMailboxCount(mailboxId.Value, uint.MaxValue);
        }

        #endregion

        #region Disposable

        public void Dispose()
        {
            if (mailboxId != null)
            {
                byte tempMailboxId = mailboxId.Value;
                mailboxId = null;

                apciService.DeleteMailbox(tempMailboxId);
            }
        }

        #endregion

        #region Methods

        public J1587ReceiveMessage GetNextMessage()
        {
            if (mailboxId != null)
            {
                return apciService.GetNextMessage(mailboxId.Value);
            }

            return null;
        }

        public void SetCount(uint count)
        {
            if (mailboxId != null)
            {
                apciService.SetMailboxCount(mailboxId.Value, count);
            }
        }

        #endregion

        #region IMailbox Methods

        /// <summary>
        /// Called through IMailbox, AddFilter throws; only the public overload below, which returns
        /// nothing, forwards filters to the service.
        /// </summary>
        bool IMailbox.AddFilter(MailboxFilter filter)
        {
            throw new NotSupportedException();
        }

        public void AddFilter(MailboxFilter filter)
        {
            if (mailboxId != null)
            {
                apciService.AddMailboxFilter(mailboxId.Value, filter);
            }
        }

        public void ClearAllFilters()
        {
            if (mailboxId != null)
            {
                apciService.ClearMailboxFilters(mailboxId.Value);
            }
        }

        /// <summary>
        /// Filters are cleared through ClearAllFilters; this member throws.
        /// </summary>
        public void ClearFilters()
        {
            throw new NotSupportedException();
        }

        public bool IncCount()
        {
            throw new NotSupportedException();
        }

        public bool AddCount(ulong ulAddCount)
        {
            throw new NotSupportedException();
        }

        public void SetCount(ulong ulInCount)
        {
            throw new NotSupportedException();
        }

        public void PutMessage(J1587ReceiveMessage RealInMessage)
        {
            throw new NotSupportedException();
        }

        public void Save192MessagePart(J1587ReceiveMessage TempMessage)
        {
            throw new NotSupportedException();
        }

        public bool GetComplete192Message(out J1587ReceiveMessage TempMessage)
        {
            throw new NotSupportedException();
        }

        public void InsertMessage(J1587ReceiveMessage Message)
        {
            throw new NotSupportedException();
        }

        public void InsertMessagePage2(J1587ReceiveMessage Message)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
