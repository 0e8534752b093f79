/*
 * Two-way task run mode; default(TaskExecutionMode) is Parallel, being zero.
 */
namespace Torronix.ApciPlus.Tools
{
    internal enum TaskExecutionMode
    {
        Parallel,
        Sequential
    }
}
