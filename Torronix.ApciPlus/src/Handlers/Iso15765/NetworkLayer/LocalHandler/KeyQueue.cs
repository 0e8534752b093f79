/*
 * Thread-safe queue of keyed elements, at most one element per key, in the order they were added.
 * Changed is raised after every add and remove.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class KeyQueue<T> where T : class, IKeyable
    {
        private readonly List<T> elements = new List<T>();

        internal event Action Changed;

        /// <summary>
        /// A copy of the elements in queue order.
        /// </summary>
        public T[] Queue
        {
            get
            {
                lock (this.elements)
                {
                    return this.elements.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns false, leaving the queue as it is, when an element with the same key is queued.
        /// </summary>
        public bool Add(T element)
        {
            lock (this.elements)
            {
                if (this.elements.Any(e => Equals(e.Key, element.Key)))
                {
                    return false;
                }

                this.elements.Add(element);
            }

            this.Changed?.Invoke();
            return true;
        }

        public bool Remove(T element)
        {
            bool removed;
            lock (this.elements)
            {
                removed = this.elements.Remove(element);
            }

            this.Changed?.Invoke();
            return removed;
        }

        /// <summary>
        /// The element queued under the key, or null.
        /// </summary>
        public T Get(object key)
        {
            lock (this.elements)
            {
                return this.elements.FirstOrDefault(e => Equals(e.Key, key));
            }
        }
    }
}
