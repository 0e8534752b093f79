/*
 * Gives the scheduler a direct handle to the implementer's ISchedulee, whose WantsExecutionTime it
 * can query.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Schedulable interface provides a direct access from the scheduler
    /// system to the schedulee interface. Done to avoid major rework in 
    /// existing network layered class and interfaces
    /// </summary>
    internal interface ISchedulable
    {
        ISchedulee Schedulee { get; }
    }
}
