/*
 * A step that hands over from one task to another when the sequence reaches it, typically copying
 * the result of a finished task into a task that runs later. An exception thrown by the method
 * fails the bridge and with it the set.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;

    internal class Bridge<From, To> : TaskBase where From : ITask
    {
        private readonly From from;
        private readonly To to;
        private readonly CrossDelegate<From, To> cross;

        /// <param name="from">The task handed over from; the bridge runs at its priority.</param>
        /// <param name="to">The task handed over to.</param>
        /// <param name="cross">The method to call with both.</param>
        public Bridge(From from, To to, CrossDelegate<From, To> cross)
            : base(from.Priority)
        {
            this.from = from;
            this.to = to;
            this.cross = cross;
        }

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            try
            {
                cross(from, to);
                Set(TaskState.Completed);
            }
            catch (Exception e)
            {
                Set(e);
            }
        }
    }
}
