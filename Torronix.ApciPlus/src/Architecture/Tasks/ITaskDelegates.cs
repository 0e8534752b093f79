/*
 * Declares the callback shapes tasks use for new-task notification, cross calls, wake-ups and
 * jumps, plus the four-state lifecycle every ITask reports through State.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal delegate void NewTaskDelegate(ITask task);
    internal delegate void CrossDelegate<From, To>(From from, To to);
    internal delegate void WakeUpDelegate();
    internal delegate void JumpDelegate();
    /// <summary>
    /// The constraint limits the argument to TaskBase or its subclasses. The parameterless
    /// JumpDelegate above is a separate type with the same name.
    /// </summary>
    internal delegate void JumpDelegate<TaskType>(TaskType task) where TaskType : TaskBase;


    /// <summary>
    /// With no explicit values Idle is 0, so default(TaskState) is Idle.
    /// </summary>
    internal enum  TaskState
    {
        /// <summary>
        /// Task is waiting to be executed or is being executed.
        /// </summary>
        Idle,

        /// <summary>
        /// Task is waiting for something, eg communication.
        /// </summary>
        Busy,

        /// <summary>
        /// Task has completed, generally NOT failing. It may have failed tho.
        /// </summary>
        Completed,

        /// <summary>
        /// Task has failed in a way which it does not tolerate or know how to recover from.
        /// </summary>
        Failed
    }
}
