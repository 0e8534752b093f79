namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Pairs adapter and communication settings. Use Clone to change them without affecting the
    /// connection that owns them.
    /// </summary>
    public interface IConnectionSettings
    {
        /// <summary>
        /// Get the Adapter settings
        /// </summary>
        IAdapterSettings AdapterSettings { get; }

        /// <summary>
        /// Get the Communication settings
        /// </summary>
        ICommunicationSettings CommunicationSettings { get; }

        /// <summary>
        /// Creates a copy of the current settings
        /// </summary>
        IConnectionSettings Clone();

        /// <summary>
        /// Applies the settings for the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        void ApplySettings(IConnection connection);
    }

 }
