namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Communication settings that are bound to the adapter protocol they were created for.
    /// </summary>
    public interface ICommunicationSettings : ISettings
    {
        /// <summary>
        /// Get the instance of adapter protocol used for connected ecu manager session.
        /// </summary>
        IProtocol AdapterProtocol { get; }
    }
    
}
