/*
 * Common part of every task: priority, state, the recorded exception, the wake-up callback, the
 * time monitor and progress estimation. A task reports Failed as soon as an exception is set on
 * it. ExecuteCatching runs a task and records whatever it throws on that task, so a failing child
 * never escapes into the code that drives it.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;
    using Torronix.ApciPlus.Checking;
    using Torronix.ApciPlus.Logging;
    using Torronix.ApciPlus.Utilities;

    internal abstract class TaskBase : ITask
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(TaskBase));

        /// <summary>
        /// Guards the task's own data against the threads that deliver confirmations and against
        /// the thread that polls progress.
        /// </summary>
        protected readonly object Lock = new object();

        private TaskState state = TaskState.Idle;
        private Exception exception;

        protected TaskBase(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; set; }

        public virtual TaskState State
        {
            get { return state; }
        }

        public virtual Exception Exception
        {
            get { return exception; }
        }

        public virtual ITimeMonitor TimeMonitor { get; set; }

        public virtual WakeUpDelegate WakeUpFcn { get; set; }

        /// <summary>
        /// Estimates how far a task that is not yet done has come; null estimates nothing, so the
        /// task reports 0 until it is done.
        /// </summary>
        public IProgress ProgressTracker { get; set; }

        public abstract void Execute();

        public bool IsDone()
        {
            TaskState current = State;
            return current == TaskState.Completed || current == TaskState.Failed;
        }

        public virtual Progress GetProgress()
        {
            return new Progress((int)GetProgressBasisPoints(), true);
        }

        public virtual object PopProgressItems()
        {
            return null;
        }

        /// <summary>
        /// 10000 once done, otherwise the tracker's estimate.
        /// </summary>
        protected uint GetProgressBasisPoints()
        {
            if (IsDone())
            {
                return 10000;
            }

            return ProgressTracker == null ? 0 : ProgressTracker.EstimateBasisPointsDone();
        }

        /// <summary>
        /// Records the exception and makes the task report Failed.
        /// </summary>
        protected internal void Set(Exception exception)
        {
            this.exception = exception;
            this.state = TaskState.Failed;
        }

        protected internal void Set(TaskState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Tells whoever drives this task that something it waited for has happened.
        /// </summary>
        protected internal void WakeUp()
        {
            WakeUpFcn?.Invoke();
        }

        public void Clock(int point)
        {
            if (TimeMonitor != null && TimeMonitor.IsOn)
            {
                TimeMonitor.Clock(point);
            }
        }

        public void Add(int duration, int start, int end)
        {
            if (TimeMonitor != null && TimeMonitor.IsOn)
            {
                TimeMonitor.Add(duration, start, end);
            }
        }

        public void Add(Measurement measurement)
        {
            Add(measurement.Duration, measurement.Start, measurement.End);
        }

        protected static void AssertNotNull(object reference)
        {
            Check.NotNull.Assert(log, reference, "Reference is null.");
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return ToString(0);
        }

        /// <summary>
        /// One line for this task, indented by its nesting level; sets add a line for each child.
        /// </summary>
        public virtual string ToString(int nestingLevel)
        {
            return new string(' ', 2 * nestingLevel) + LocalToString(nestingLevel);
        }

        /// <summary>
        /// The description of this task alone, without indentation and children.
        /// </summary>
        protected virtual string LocalToString(int nestingLevel)
        {
            return String.Format("{0} ({1})", GetType().Name, State);
        }

        /// <summary>
        /// Executes the task; an exception it throws is recorded on the task, or on its shielded
        /// or background task, which then reports Failed.
        /// </summary>
        internal static void ExecuteCatching(ITask task)
        {
            try
            {
                task.Execute();
            }
            catch (Exception e)
            {
                log.Both.Error(e);
                ITask target = task;
                while (target is IShield || target is IBackground)
                {
                    target = target is IShield shield ? shield.Shielded : ((IBackground)target).BackgroundTask;
                }

                if (target is TaskBase taskBase)
                {
                    taskBase.Set(taskBase.Exception ?? e);
                }
            }
        }

        /// <summary>
        /// The exception of a failed task: its own, else the first one found inside it.
        /// </summary>
        internal static Exception FindException(ITask task)
        {
            if (task.Exception != null)
            {
                return task.Exception;
            }

            if (task is TaskSet taskSet)
            {
                return taskSet.GetFirstException();
            }

            if (task is IShield shield)
            {
                return FindException(shield.Shielded);
            }

            if (task is IBackground background)
            {
                return FindException(background.BackgroundTask);
            }

            return null;
        }
    }
}
