/*
 * Exposes the task an implementer runs as its background task.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal interface IBackground
    {
        ITask BackgroundTask { get; }
    }
}
