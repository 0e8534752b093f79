/*
 * Base for result collections: keeps the results in the order given and exposes them by index and
 * by enumeration. Derived results reach the list through the protected field.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Utilities
{
    public class GenericResults<T> : IEnumerable<T>
    {
        protected IList<T> list;

        public GenericResults(IList<T> list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return list.Count; }
        }

        public T this[int index]
        {
            get { return list[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
