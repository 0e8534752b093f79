/*
 * Runs a task on a thread of its own, so that a task which blocks (for example on a database)
 * does not hold up the tasks beside it. The wrapper is Busy while the thread runs and then takes
 * the state of the task, waking up its own driver.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;
    using System.Threading;

    internal class Background<T> : TaskBase, IBackground where T : ITask
    {
        private readonly T task;
        private readonly AutoResetEvent taskWokeUp = new AutoResetEvent(false);
        private Thread thread;
        private bool isFinished;

        public Background(T task)
            : base(task.Priority)
        {
            this.task = task;
            task.WakeUpFcn = () => taskWokeUp.Set();
        }

        public ITask BackgroundTask
        {
            get { return task; }
        }

        public override TaskState State
        {
            get
            {
                lock (Lock)
                {
                    if (thread == null)
                    {
                        return TaskState.Idle;
                    }

                    return isFinished ? task.State : TaskState.Busy;
                }
            }
        }

        public override Exception Exception
        {
            get { return task.Exception; }
        }

        public override void Execute()
        {
            lock (Lock)
            {
                if (thread != null)
                {
                    return;
                }

                thread = new Thread(Run) { IsBackground = true, Name = task.GetType().Name };
                thread.Start();
            }
        }

        private void Run()
        {
            while (!task.IsDone())
            {
                ExecuteCatching(task);
                if (task.State == TaskState.Busy)
                {
                    taskWokeUp.WaitOne();
                }
            }

            lock (Lock)
            {
                isFinished = true;
            }

            WakeUp();
        }

        public override Progress GetProgress()
        {
            return task.GetProgress();
        }

        public override object PopProgressItems()
        {
            return task.PopProgressItems();
        }

        public override void Dispose()
        {
            task.Dispose();
            base.Dispose();
        }
    }
}
