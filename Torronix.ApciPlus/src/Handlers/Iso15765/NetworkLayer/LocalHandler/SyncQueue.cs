/*
 * Thread-safe first-in first-out list. ElementAvailable is signalled while the list holds an
 * element. Enumerating goes over a copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Keeps elements in the order added, guarded by a lock on the list itself, and lets a consumer
    /// block on ElementAvailable until there is work. GetFirst only looks at the head, so a
    /// consumer must call Remove once it is done with that element.
    /// </summary>
    internal class SyncQueue<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> elements = new List<T>();
        private readonly ManualResetEvent elementAvailable = new ManualResetEvent(false);

        public WaitHandle ElementAvailable
        {
            get { return this.elementAvailable; }
        }

        public int Count
        {
            get
            {
                lock (this.elements)
                {
                    return this.elements.Count;
                }
            }
        }

        public void Add(T element)
        {
            lock (this.elements)
            {
                this.elements.Add(element);
                // The event is set under the same lock as the insertion, so a concurrent Remove
                // cannot reset it after this element went in.
                this.elementAvailable.Set();
            }
        }

        public bool Remove(T element)
        {
            lock (this.elements)
            {
                bool removed = this.elements.Remove(element);
                // The event is reset only when the list is empty: removing one of three elements
                // leaves it set.
                if (this.elements.Count == 0)
                {
                    this.elementAvailable.Reset();
                }

                return removed;
            }
        }

        /// <summary>
        /// The first element, left in the list, or null when the list is empty.
        /// </summary>
        public T GetFirst()
        {
            lock (this.elements)
            {
                return this.elements.Count > 0 ? this.elements[0] : null;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (this.elements)
            {
                // The snapshot is taken under the lock, so an Add or Remove during enumeration
                // cannot break the iteration.
                return new List<T>(this.elements).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
