/*
 * A step that calls a method when the sequence reaches it, typically to look at what the tasks
 * before it produced and to decide which tasks follow. Cliff<T> hands the method the task it was
 * built with. An exception thrown by the method fails the cliff and with it the set.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;

    internal class Cliff : TaskBase
    {
        private readonly JumpDelegate jump;

        /// <param name="owner">The task the cliff belongs to; the cliff runs at its priority.</param>
        /// <param name="jump">The method to call.</param>
        public Cliff(ITask owner, JumpDelegate jump)
            : base(owner.Priority)
        {
            this.jump = jump;
        }

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            try
            {
                jump();
                Set(TaskState.Completed);
            }
            catch (Exception e)
            {
                Set(e);
            }
        }
    }

    internal class Cliff<TaskType> : TaskBase where TaskType : TaskBase
    {
        private readonly TaskType task;
        private readonly JumpDelegate<TaskType> jump;

        /// <param name="task">The task handed to the method; the cliff runs at its priority.</param>
        /// <param name="jump">The method to call.</param>
        public Cliff(TaskType task, JumpDelegate<TaskType> jump)
            : base(task.Priority)
        {
            this.task = task;
            this.jump = jump;
        }

        public override void Execute()
        {
            if (IsDone())
            {
                return;
            }

            try
            {
                jump(task);
                Set(TaskState.Completed);
            }
            catch (Exception e)
            {
                Set(e);
            }
        }
    }
}
