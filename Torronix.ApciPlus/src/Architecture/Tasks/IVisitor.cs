/*
 * Visits one task and returns a bool result for it.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    internal interface IVisitor
    {
        bool Execute(ITask task);
    }
}
