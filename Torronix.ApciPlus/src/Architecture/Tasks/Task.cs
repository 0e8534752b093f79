/*
 * A single step that does its work in Execute and reports the outcome through Set.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal abstract class Task : TaskBase
    {
        protected Task(int priority)
            : base(priority)
        {
        }
    }
}
