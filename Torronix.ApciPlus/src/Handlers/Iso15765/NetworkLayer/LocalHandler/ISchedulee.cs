/*
 * Marks a component as ready to take scheduled execution time. Its single flag tells the
 * scheduler, which reaches it through ISchedulable, whether the component currently wants a turn.
 */
namespace Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.LocalHandler
{
    /// <summary>
    /// Schedulee type interface
    /// Note that the ISchedulable interface actually provides the communication
    /// mechanism between the component that supply the ISchedulable interface
    /// and the ISchedulee interface.
    /// This interface serves as flag to indicate that the current component is
    /// ready to support a schedule source.
    /// </summary>
    internal interface ISchedulee
    {
        bool WantsExecutionTime { get; }
    }
}
