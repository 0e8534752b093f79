// Stands in for the Android head project's main (UI) thread and its looper: one thread runs every UI action in turn.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace BeldaRen.Host.Platform
{
    /// <summary>
    /// The app's UI thread. Work posted from any thread runs here one item at a time, and awaits
    /// that start on this thread continue on it, as on the device's main looper. After each item
    /// the <see cref="Idle"/> callback runs, so the platform can bring the screen up to date.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<WorkItem> queue = new BlockingCollection<WorkItem>();
        readonly Thread thread;
        long lastActivityTicks = DateTime.UtcNow.Ticks;
        int running;

        public MainThread()
        {
            thread = new Thread(Loop) { Name = "main", IsBackground = true };
        }

        /// <summary>
        /// Runs on the UI thread after each work item.
        /// </summary>
        public Action Idle { get; set; }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>
        /// True while no work waits or runs and nothing has run for the given time. Timer ticks
        /// and animation frames do not count as work.
        /// </summary>
        public bool IsQuietFor(TimeSpan time)
        {
            return queue.Count == 0 && Volatile.Read(ref running) == 0
                && DateTime.UtcNow.Ticks - Interlocked.Read(ref lastActivityTicks) >= time.Ticks;
        }

        public void Start()
        {
            thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(new WorkItem(() => d(state), true));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(new WorkItem(action, true));
        }

        /// <summary>
        /// Queues a tick of a timer or of the animation clock.
        /// </summary>
        public void BeginInvokeTick(Action action)
        {
            queue.Add(new WorkItem(action, false));
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for its result.
        /// </summary>
        public T Invoke<T>(Func<T> function)
        {
            return Invoke(function, true);
        }

        /// <summary>
        /// Runs the function on the UI thread and waits for its result, as a look at the screen
        /// that is no work of the app's.
        /// </summary>
        public T Look<T>(Func<T> function)
        {
            return Invoke(function, false);
        }

        T Invoke<T>(Func<T> function, bool isWork)
        {
            if (IsCurrent)
            {
                return function();
            }

            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                queue.Add(new WorkItem(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, isWork));
                done.Wait();
            }

            if (error != null)
            {
                throw error;
            }

            return result;
        }

        public void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                if (item.IsWork)
                {
                    Volatile.Write(ref running, 1);
                }

                try
                {
                    item.Action();
                    Idle?.Invoke();
                }
                catch (Exception e)
                {
                    // On the device an exception that reaches the looper ends the app; here it is
                    // shown and the app goes on, so the rest of a session can still be followed.
                    Console.Error.WriteLine("[unhandled exception on the UI thread] " + e);
                }
                finally
                {
                    if (item.IsWork)
                    {
                        Interlocked.Exchange(ref lastActivityTicks, DateTime.UtcNow.Ticks);
                        Volatile.Write(ref running, 0);
                    }
                }
            }
        }

        readonly struct WorkItem
        {
            public WorkItem(Action action, bool isWork)
            {
                Action = action;
                IsWork = isWork;
            }

            public Action Action { get; }

            public bool IsWork { get; }
        }
    }
}
