/*
 * Runs its children one after the other in list order. Execute goes on with the next child as
 * long as the current one completes at once, and returns when a child is waiting, has not finished
 * or has failed; a failed child stops the set.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System.Collections.Generic;
    using System.Linq;

    internal class SequentialTaskSet : TaskSet
    {
        public SequentialTaskSet(int priority)
            : base(priority)
        {
        }

        public override void Execute()
        {
            while (EvaluateState() != TaskState.Failed)
            {
                // The current child is looked up again each round, because a finished child may
                // have added, inserted or removed tasks.
                ITask current = Snapshot().FirstOrDefault(t => !t.IsDone());
                if (current == null)
                {
                    return;
                }

                ExecuteChild(current);

                if (current.State != TaskState.Completed)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Busy when the current child waits, Idle when it can go on at once.
        /// </summary>
        protected override TaskState EvaluateRunningState(List<TaskState> states)
        {
            TaskState current = states.First(s => s != TaskState.Completed);
            return current == TaskState.Busy ? TaskState.Busy : TaskState.Idle;
        }
    }
}
