/*
 * Hands out, one at a time and in turn, the queued elements that want execution time.
 * ElementAvailable is signalled while at least one of them does. The element last handed out can
 * step aside with SignOff, so only the others count, until SignUp; an element calls SignUp as
 * well when it becomes ready, which makes the scheduler look again.
 */
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    internal class Scheduler<T> : IScheduler where T : class, IKeyable, ISchedulable
    {
        private readonly KeyQueue<T> queue;
        private readonly ManualResetEvent elementAvailable = new ManualResetEvent(false);
        private readonly object syncObject = new object();
        private T current;
        private T signedOff;
        private int nextIndex;

        public Scheduler(KeyQueue<T> queue)
        {
            this.queue = queue;
            this.queue.Changed += this.Update;
        }

        public WaitHandle ElementAvailable
        {
            get { return this.elementAvailable; }
        }

        /// <summary>
        /// The next element, in turn, that wants execution time, or null.
        /// </summary>
        public T GetObject()
        {
            lock (this.syncObject)
            {
                T[] elements = this.queue.Queue;
                T found = null;
                for (int i = 0; i < elements.Length && found == null; i++)
                {
                    T candidate = elements[(this.nextIndex + i) % elements.Length];
                    if (candidate.Schedulee.WantsExecutionTime)
                    {
                        found = candidate;
                        this.nextIndex = (this.nextIndex + i + 1) % elements.Length;
                    }
                }

                this.current = found;
                this.signedOff = null;
                this.Update();
                return found;
            }
        }

        public void SignOff()
        {
            lock (this.syncObject)
            {
                this.signedOff = this.current;
                this.Update();
            }
        }

        public void SignUp()
        {
            lock (this.syncObject)
            {
                this.signedOff = null;
                this.Update();
            }
        }

        private void Update()
        {
            lock (this.syncObject)
            {
                if (this.queue.Queue.Any(e => e != this.signedOff && e.Schedulee.WantsExecutionTime))
                {
                    this.elementAvailable.Set();
                }
                else
                {
                    this.elementAvailable.Reset();
                }
            }
        }
    }
}
