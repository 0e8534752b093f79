/*
 * Waits a given time without holding the thread that drives it: the first Execute starts a timer
 * and the task stays Busy until the timer completes it and wakes up its driver.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System.Threading;

    internal class Sleeper : TaskBase
    {
        private readonly ulong periodMicroseconds;
        private Timer timer;

        /// <param name="periodMicroseconds">How long to wait, in microseconds.</param>
        /// <param name="priority">The priority of the task.</param>
        public Sleeper(ulong periodMicroseconds, int priority)
            : base(priority)
        {
            this.periodMicroseconds = periodMicroseconds;
        }

        public override void Execute()
        {
            lock (Lock)
            {
                if (timer != null || IsDone())
                {
                    return;
                }

                Set(TaskState.Busy);
                timer = new Timer(Elapsed, null, (long)(periodMicroseconds / 1000), Timeout.Infinite);
            }
        }

        private void Elapsed(object state)
        {
            lock (Lock)
            {
                Set(TaskState.Completed);
            }

            WakeUp();
        }

        public override void Dispose()
        {
            lock (Lock)
            {
                timer?.Dispose();
            }

            base.Dispose();
        }
    }
}
