/*
 * Wraps a task so that its failure does not fail the set it runs in: a failed shielded task is
 * reported as Completed, either always or only when the given predicate agrees. Unshield ends the
 * protection, after which the shielded task's own state shows through. Execution, exception and
 * wake-up are those of the shielded task.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System;

    internal class Shield<T> : TaskBase, IShield where T : ITask
    {
        private readonly Func<T, bool> reportFailedAsCompleted;
        private bool isShielding = true;

        public Shield(T shielded)
            : this(shielded, null)
        {
        }

        /// <param name="shielded">The task to run.</param>
        /// <param name="reportFailedAsCompleted">Decides for a failed task whether the failure is hidden; null hides every failure.</param>
        public Shield(T shielded, Func<T, bool> reportFailedAsCompleted)
            : base(shielded.Priority)
        {
            Shielded = shielded;
            this.reportFailedAsCompleted = reportFailedAsCompleted;
        }

        public T Shielded { get; }

        ITask IShield.Shielded
        {
            get { return Shielded; }
        }

        public override TaskState State
        {
            get
            {
                TaskState state = Shielded.State;
                if (state == TaskState.Failed && isShielding && (reportFailedAsCompleted == null || reportFailedAsCompleted(Shielded)))
                {
                    return TaskState.Completed;
                }

                return state;
            }
        }

        public override Exception Exception
        {
            get { return Shielded.Exception; }
        }

        public override WakeUpDelegate WakeUpFcn
        {
            get { return Shielded.WakeUpFcn; }
            set { Shielded.WakeUpFcn = value; }
        }

        public void Unshield()
        {
            isShielding = false;
        }

        public override void Execute()
        {
            ExecuteCatching(Shielded);
        }

        public override Progress GetProgress()
        {
            return Shielded.GetProgress();
        }

        public override object PopProgressItems()
        {
            return Shielded.PopProgressItems();
        }

        public override void Dispose()
        {
            Shielded.Dispose();
            base.Dispose();
        }

        public override string ToString(int nestingLevel)
        {
            return base.ToString(nestingLevel) + Environment.NewLine + Shielded.ToString(nestingLevel + 1);
        }
    }
}
