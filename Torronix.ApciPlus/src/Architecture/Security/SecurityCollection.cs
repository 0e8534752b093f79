/*
 * Securities created on demand and kept per key. The one-key collection creates a security the
 * first time its key is asked for and serves as the synchronization parent of its securities. The
 * two-key collection holds one such collection per first key; Dispose drops all securities of a
 * first key, for example when its connection closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.ApciPlus.Architecture.Security
{
    internal class SecurityCollection<Key> : ISecurityCollection<Key>, IReservable, IEnumerable<Security>
    {
        /// <summary>
        /// Created on first request and kept for the life of the collection; nothing here removes a
        /// single key.
        /// </summary>
        private readonly Dictionary<Key, Security> securities = new Dictionary<Key, Security>();
        private readonly CreateSecurityDelegate<Key> createSecurity;

        public SecurityCollection(CreateSecurityDelegate<Key> createSecurity)
        {
            this.createSecurity = createSecurity;
        }

        /// <summary>
        /// Handed to each security as its parent, so the creation below and every Enter and Leave
        /// of this collection's securities run under one lock, one at a time.
        /// </summary>
        public object SyncObject { get; } = new object();

        public Security this[Key key]
        {
            get
            {
                lock (SyncObject)
                {
                    if (!securities.TryGetValue(key, out Security security))
                    {
                        // Creating and adding under the lock means concurrent callers for the same
                        // key get one shared security, and so one shared entry count.
                        security = createSecurity(this, key);
                        securities.Add(key, security);
                    }

                    return security;
                }
            }
        }

        ISecurity ISecurityCollection<Key>.this[Key key]
        {
            get { return this[key]; }
        }

        public IEnumerator<Security> GetEnumerator()
        {
            lock (SyncObject)
            {
                // Copies the values under the lock, so enumeration sees a fixed snapshot and is
                // not broken by a security added meanwhile.
                return securities.Values.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class SecurityCollection<Key1, Key2> : ISecurityCollection<Key1, Key2>
    {
        private readonly Dictionary<Key1, SecurityCollection<Key2>> collections = new Dictionary<Key1, SecurityCollection<Key2>>();
        private readonly CreateSecurityDelegate<Key1, Key2> createSecurity;

        public SecurityCollection(CreateSecurityDelegate<Key1, Key2> createSecurity)
        {
            this.createSecurity = createSecurity;
        }

        public SecurityCollection<Key2> this[Key1 key]
        {
            get
            {
                // Locks the dictionary itself, separate from the SyncObject of each inner
                // collection.
                lock (collections)
                {
                    if (!collections.TryGetValue(key, out SecurityCollection<Key2> collection))
                    {
                        // The lambda captures the first key, so the inner collection's one-key
                        // delegate can pass both keys on.
                        collection = new SecurityCollection<Key2>((parent, key2) => createSecurity(parent, key, key2));
                        collections.Add(key, collection);
                    }

                    return collection;
                }
            }
        }

        ISecurityCollection<Key2> ISecurityCollection<Key1, Key2>.this[Key1 key]
        {
            get { return this[key]; }
        }

        public void Dispose(Key1 key)
        {
            lock (collections)
            {
                // Removing an absent key does nothing. A later lookup of the same key builds a new
                // collection whose securities start with no entered levels.
                collections.Remove(key);
            }
        }
    }
}
