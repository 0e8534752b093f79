/*
 * A task made of child tasks. Children may be added, inserted and removed while the set runs, for
 * example from a cliff. Every child wakes up whoever drives the set, and NewTaskEvent is raised
 * the first time a child is executed. The set fails as soon as it has its own exception or one of
 * its children fails.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal abstract class TaskSet : TaskBase, IAddTask
    {
        private readonly List<ITask> tasks = new List<ITask>();
        private readonly HashSet<ITask> startedTasks = new HashSet<ITask>();

        protected TaskSet(int priority)
            : base(priority)
        {
        }

        /// <summary>
        /// Raised with a child the first time the set executes it.
        /// </summary>
        public event NewTaskDelegate NewTaskEvent;

        public IList<ITask> Tasks
        {
            get { return tasks; }
        }

        public override TaskState State
        {
            get { return EvaluateState(); }
        }

        public void Add(ITask task)
        {
            task.WakeUpFcn = WakeUp;
            lock (tasks)
            {
                tasks.Add(task);
            }
        }

        public void Insert(int index, ITask task)
        {
            task.WakeUpFcn = WakeUp;
            lock (tasks)
            {
                tasks.Insert(index, task);
            }
        }

        public void Remove(IEnumerable<ITask> tasksToRemove)
        {
            lock (tasks)
            {
                foreach (ITask task in tasksToRemove.ToList())
                {
                    tasks.Remove(task);
                    startedTasks.Remove(task);
                }
            }
        }

        public IEnumerable<T> TasksOfType<T>()
        {
            return Snapshot().OfType<T>();
        }

        public T SingleOrDefaultOfType<T>()
        {
            return TasksOfType<T>().SingleOrDefault();
        }

        /// <summary>
        /// The set's own exception, else that of the first failed child.
        /// </summary>
        public Exception GetFirstException()
        {
            if (Exception != null)
            {
                return Exception;
            }

            foreach (ITask task in Snapshot())
            {
                if (task.State == TaskState.Failed)
                {
                    Exception exception = FindException(task);
                    if (exception != null)
                    {
                        return exception;
                    }
                }
            }

            return null;
        }

        protected List<ITask> Snapshot()
        {
            lock (tasks)
            {
                return tasks.ToList();
            }
        }

        /// <summary>
        /// Failed when the set has its own exception or a child failed, Completed when every child
        /// completed; otherwise it is up to the kind of set.
        /// </summary>
        protected TaskState EvaluateState()
        {
            if (Exception != null)
            {
                return TaskState.Failed;
            }

            List<TaskState> states = Snapshot().Select(t => t.State).ToList();
            if (states.Contains(TaskState.Failed))
            {
                return TaskState.Failed;
            }

            if (states.All(s => s == TaskState.Completed))
            {
                return TaskState.Completed;
            }

            return EvaluateRunningState(states);
        }

        /// <summary>
        /// Busy or Idle for a set that has children which are not done.
        /// </summary>
        protected abstract TaskState EvaluateRunningState(List<TaskState> states);

        /// <summary>
        /// Executes a child, raising NewTaskEvent first when it has not been executed before.
        /// </summary>
        protected void ExecuteChild(ITask task)
        {
            bool isNew;
            lock (tasks)
            {
                isNew = startedTasks.Add(task);
            }

            if (isNew)
            {
                NewTaskEvent?.Invoke(task);
            }

            ExecuteCatching(task);
        }

        public override void Dispose()
        {
            foreach (ITask task in Snapshot())
            {
                task.Dispose();
            }

            base.Dispose();
        }

        public override string ToString(int nestingLevel)
        {
            var builder = new StringBuilder(base.ToString(nestingLevel));
            foreach (ITask task in Snapshot())
            {
                builder.AppendLine();
                builder.Append(task.ToString(nestingLevel + 1));
            }

            return builder.ToString();
        }
    }
}
