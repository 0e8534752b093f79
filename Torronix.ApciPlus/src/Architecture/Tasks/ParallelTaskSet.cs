/*
 * Runs its children side by side: each Execute gives every child that is not done a turn. The set
 * waits (Busy) only when every unfinished child waits.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System.Collections.Generic;
    using System.Linq;

    internal class ParallelTaskSet : TaskSet
    {
        public ParallelTaskSet(int priority)
            : base(priority)
        {
        }

        public override void Execute()
        {
            foreach (ITask task in Snapshot())
            {
                if (!task.IsDone())
                {
                    ExecuteChild(task);
                }
            }
        }

        protected override TaskState EvaluateRunningState(List<TaskState> states)
        {
            return states.Where(s => s != TaskState.Completed).All(s => s == TaskState.Busy) ? TaskState.Busy : TaskState.Idle;
        }
    }
}
