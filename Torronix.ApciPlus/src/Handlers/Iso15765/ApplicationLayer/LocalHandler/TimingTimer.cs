/*
 * One-shot timer of the request handler. Start arms it for Interval milliseconds; when it runs out
 * the timer turns inactive and calls its handler, both while holding the lock object it was given,
 * so a Stop made under that lock is never overtaken by an expiry already on its way. Fire ends the
 * timer and calls the handler at once.
 */
using System;
using System.Threading;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class TimingTimer : IDisposable
    {
        private readonly Action<object> handler;
        private readonly string name;
        private readonly object syncObject;
        private Timer timer;

        /// <summary>
        /// Counts the starts and stops; an expiry that belongs to an earlier count is dropped.
        /// </summary>
        private int generation;
        private bool isActive;

        public TimingTimer(Action<object> handler, string name, object syncObject)
        {
            this.handler = handler;
            this.name = name;
            this.syncObject = syncObject;
        }

        /// <summary>
        /// Milliseconds from Start until the timer runs out.
        /// </summary>
        public int Interval { get; set; }

        public bool IsActive
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.isActive;
                }
            }
        }

        public void Start()
        {
            lock (this.syncObject)
            {
                this.DisposeTimer();
                this.generation++;
                this.isActive = true;
                // Each start gets its own timer, which carries the generation it belongs to.
                this.timer = new Timer(this.Elapsed, this.generation, Math.Max(0, this.Interval), Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (this.syncObject)
            {
                this.generation++;
                this.isActive = false;
                this.DisposeTimer();
            }
        }

        /// <summary>
        /// Ends the timer and runs its handler now.
        /// </summary>
        public void Fire()
        {
            lock (this.syncObject)
            {
                this.Stop();
                this.handler(null);
            }
        }

        private void Elapsed(object state)
        {
            lock (this.syncObject)
            {
                if (!this.isActive || (int)state != this.generation)
                {
                    return;
                }

                this.isActive = false;
                this.DisposeTimer();
                this.handler(null);
            }
        }

        private void DisposeTimer()
        {
            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} ms, {2})", this.name, this.Interval, this.isActive ? "active" : "stopped");
        }
    }
}
