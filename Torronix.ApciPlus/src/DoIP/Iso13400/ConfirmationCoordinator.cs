/*
 * Tracks which tester/server address pairs have a request in progress, so a second request for the
 * same pair is refused until the first is removed. All access locks the inner collection.
 * RemoveAll returns the pending pairs and empties the set in one locked step.
 */
namespace Torronix.ApciPlus.DoIP.Iso13400 {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Torronix.ApciPlus.Logging;

    internal class ConfirmationCoordinator {
        private readonly AddressPairCollection collection;
        DoubleLog Log;

        public ConfirmationCoordinator(DoubleLog log) {
            Log = log;
            this.collection = new AddressPairCollection(log);
        }

        public void Add(ushort testerAddress, ushort serverAddress) {
            lock (this.collection) {
                this.collection.Add(testerAddress, serverAddress);    
            }
        }

        public bool Remove(ushort testerAddress, ushort serverAddress) {
            lock (this.collection) {
                return this.collection.Remove(testerAddress, serverAddress);
            }
        }

        public IEnumerable<AddressPair> RemoveAll()
        {
            lock (this.collection)
            {
                // The list is copied before Clear and inside the lock, so the caller gets every
                // pending pair exactly once, even when Add or Remove run on other threads.
                var result = this.collection.ToList();
                this.collection.Clear();
                return result;
            }
        }

        private class AddressPairCollection : KeyedCollection<int, AddressPair>
        {
            DoubleLog Log;

            public AddressPairCollection(DoubleLog log)
            {
                Log = log;
            }

            public void Add(ushort testerAddress, ushort serverAddress)
            {
                var addressPair = new AddressPair(testerAddress, serverAddress);
                if (this.Contains(addressPair)) {
                    // A pair equal in both addresses is logged as a warning and thrown instead of
                    // being added twice.
                    throw Log.Private.Warn(new Exception("Request is already in progress."));
                }

                // This call resolves to the inherited single-item Add, not back to the two-address
                // overload.
                this.Add(addressPair);
            }

            public bool Remove(ushort testerAddress, ushort serverAddress)
            {
                // Returns false when no such pair is pending.
                return this.Remove(GetKey(testerAddress, serverAddress));
            }

            protected override int GetKeyForItem(AddressPair item)
            {
                return GetKey(item.Tester, item.Server);
            }

            private static int GetKey(ushort testerAddress, ushort serverAddress) {
                // Packs both addresses into one int, with the tester in the low 16 bits and the
                // server in the high 16 bits on a little-endian machine: tester 0x0E80 with server
                // 0x1001 gives 0x10010E80.
                byte[] buffer = new byte[] { (byte)(testerAddress & 0xff), (byte)(testerAddress >> 8), (byte)(serverAddress & 0xff), (byte)(serverAddress >> 8) };
                return BitConverter.ToInt32(buffer, 0);
            }
        }
    }

    internal struct AddressPair {
        public ushort Tester;
        public ushort Server;

        public AddressPair(ushort tester, ushort server) {
            Tester = tester;
            Server = server;
        }
    }
}
