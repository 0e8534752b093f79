/*
 * Base of the tasks that ask a data source once: Execute runs the query on the calling thread
 * (wrap the task in Background to run it on its own thread) and keeps its answer. The task
 * completes with the answer or fails with the exception the query threw. GetResult is null until
 * the task has completed.
 */
using System;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Logging;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal abstract class DataSourceTask<TResult> : Task where TResult : class
    {
        private static readonly DoubleLog log = new DoubleLog(typeof(DataSourceTask<TResult>));
        private TResult result;

        protected DataSourceTask(int priority)
            : base(priority)
        {
            ProgressTracker = new BinaryProgressTracker();
        }

        /// <summary>
        /// Asks the data source; runs once.
        /// </summary>
        protected abstract TResult Query();

        public override void Execute()
        {
            lock (Lock)
            {
                if (IsDone() || State == TaskState.Busy)
                {
                    return;
                }

                Set(TaskState.Busy);
            }

            try
            {
                TResult answer = Query();
                lock (Lock)
                {
                    result = answer;
                }

                Set(TaskState.Completed);
            }
            catch (Exception e)
            {
                Set(log.Both.Error(e));
            }
        }

        /// <summary>
        /// The answer of the data source; null until the task has completed.
        /// </summary>
        public virtual TResult GetResult()
        {
            lock (Lock)
            {
                return State == TaskState.Completed ? result : null;
            }
        }

        protected override string LocalToString(int nestingLevel)
        {
            return string.Format("{0} ({1})", GetType().Name, State);
        }
    }
}
