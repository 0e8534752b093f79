namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Protocol description interface.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// Gets the name of the protocol.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        string Description { get; }
    }
}
