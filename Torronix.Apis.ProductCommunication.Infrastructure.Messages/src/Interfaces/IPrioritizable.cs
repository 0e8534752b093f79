namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces
{
    /// <summary>
    /// Represents anything that can be ordered by priority.
    /// </summary>
    public interface IPrioritizable
    {
        /// <summary>
        /// Gets the priority; a lower value means a higher priority.
        /// </summary>
        int Priority { get; }
    }
}
