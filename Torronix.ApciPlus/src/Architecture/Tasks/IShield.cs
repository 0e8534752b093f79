/*
 * Exposes the task the implementer wraps, as Shielded.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal interface IShield
    {
        ITask Shielded { get; }
    }
}
