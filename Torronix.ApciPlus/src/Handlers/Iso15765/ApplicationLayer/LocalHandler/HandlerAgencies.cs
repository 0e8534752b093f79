/*
 * Reservation queue of a coordinator's channels: the functional channel, and one physical channel
 * per target address. Book places a reservation with a priority; the reservation with the highest
 * priority (the earliest of equal ones) is first in line and its wait handle is signalled. While a
 * reservation is first in line, only its own channel is granted access; with no reservations every
 * channel is. A reservation that has been granted access keeps its place only until durationMs
 * has passed without its channel asking again, after which it goes behind the others of its
 * priority. QueueChanged is signalled whenever the queue changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Handlers.Iso15765.ApplicationLayer.LocalHandler
{
    internal class HandlerAgencies : IDisposable
    {
        private readonly object syncObject = new object();
        private readonly List<Booking> bookings = new List<Booking>();
        private readonly AutoResetEvent queueChanged = new AutoResetEvent(false);
        private long nextOrder;

        internal class Grant
        {
            public Grant(bool isGranted, Exception exception)
            {
                this.IsGranted = isGranted;
                this.Exception = exception;
            }

            public bool IsGranted { get; private set; }

            public Exception Exception { get; private set; }
        }

        private class Booking
        {
            public TAType TaType;
            public ushort Ta;
            public int Priority;
            public uint DurationMs;
            public long Order;
            public DateTime LastGranted;
            public readonly ManualResetEvent FirstInLine = new ManualResetEvent(false);

            public bool IsFor(TAType taType, ushort ta)
            {
                return this.TaType == taType && (taType == TAType.Functional || this.Ta == ta);
            }
        }

        public int Count
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.bookings.Count;
                }
            }
        }

        public WaitHandle QueueChanged
        {
            get { return this.queueChanged; }
        }

        public WaitHandle Book(TAType taType, ushort ta, int priority, uint durationMs, out object context)
        {
            var booking = new Booking { TaType = taType, Ta = ta, Priority = priority, DurationMs = durationMs };
            lock (this.syncObject)
            {
                booking.Order = this.nextOrder++;
                this.bookings.Add(booking);
                this.Update();
            }

            context = booking;
            return booking.FirstInLine;
        }

        public void Cancel(TAType taType, ushort ta, object context)
        {
            lock (this.syncObject)
            {
                var booking = context as Booking;
                if (booking != null && this.bookings.Remove(booking))
                {
                    booking.FirstInLine.Set();
                    this.Update();
                }
            }
        }

        public Grant GrantAccess(TAType taType, ushort ta)
        {
            lock (this.syncObject)
            {
                var first = this.First();
                if (first == null || first.IsFor(taType, ta))
                {
                    return new Grant(true, null);
                }

                return new Grant(false, new InvalidOperationException(string.Format("Channel {0} 0x{1:X2} is reserved with priority {2}.", first.TaType, first.Ta, first.Priority)));
            }
        }

        /// <summary>
        /// The channel got its handler; its reservation, if any, is marked as served now.
        /// </summary>
        public void ThankYou(TAType taType, ushort ta)
        {
            lock (this.syncObject)
            {
                var booking = this.bookings.FirstOrDefault(b => b.IsFor(taType, ta));
                if (booking != null)
                {
                    booking.LastGranted = DateTime.Now;
                }
            }
        }

        public void NotifyFunctional()
        {
            this.NotifyIdle(TAType.Functional, 0);
        }

        public void NotifyPhysical(ushort physicalAddress)
        {
            this.NotifyIdle(TAType.Physical, physicalAddress);
        }

        /// <summary>
        /// A channel went idle: a first-in-line reservation whose duration has run out since it was
        /// last served goes behind the others of its priority.
        /// </summary>
        private void NotifyIdle(TAType taType, ushort ta)
        {
            lock (this.syncObject)
            {
                var first = this.First();
                if (first != null && first.IsFor(taType, ta) && first.LastGranted != default(DateTime)
                    && (DateTime.Now - first.LastGranted).TotalMilliseconds >= first.DurationMs)
                {
                    first.Order = this.nextOrder++;
                    first.LastGranted = default(DateTime);
                }

                this.Update();
            }
        }

        private Booking First()
        {
            return this.bookings.OrderByDescending(b => b.Priority).ThenBy(b => b.Order).FirstOrDefault();
        }

        /// <summary>
        /// Signals the first-in-line reservation and resets the others.
        /// </summary>
        private void Update()
        {
            var first = this.First();
            foreach (var booking in this.bookings)
            {
                if (booking == first)
                {
                    booking.FirstInLine.Set();
                }
                else
                {
                    booking.FirstInLine.Reset();
                }
            }

            this.queueChanged.Set();
        }

        public void Dispose()
        {
            lock (this.syncObject)
            {
                // Nobody is left waiting for a reservation.
                foreach (var booking in this.bookings)
                {
                    booking.FirstInLine.Set();
                }

                this.bookings.Clear();
                this.queueChanged.Set();
            }
        }
    }
}
