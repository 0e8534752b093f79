/*
 * Accepts a task into whatever collects tasks, through a single Add.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal interface IAddTask
    {
        void Add(ITask task);
    }
}
