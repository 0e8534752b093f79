/*
 * Pairs the adapter settings and the communication settings of one connection. Clone copies both
 * halves through their own Clone, so the copy can be changed without touching the connection that
 * owns the original. ApplySettings applies the adapter half first and then the communication half.
 */
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Adapter and communication settings for a connection.
    /// </summary>
    public class ConnectionSettings : IConnectionSettings
    {
        private static readonly Logging.DoubleLog log = new Logging.DoubleLog(typeof(ConnectionSettings));

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
        /// </summary>
        /// <param name="adapterSettings">The adapter settings.</param>
        /// <param name="communicationSettings">The communication settings.</param>
        public ConnectionSettings(IAdapterSettings adapterSettings, ICommunicationSettings communicationSettings)
        {
            Check.NotNull.Require(log, adapterSettings, "adapterSettings");
            Check.NotNull.Require(log, communicationSettings, "communicationSettings");
            this.AdapterSettings = adapterSettings;
            this.CommunicationSettings = communicationSettings;
        }

        /// <summary>
        /// Get the Adapter settings
        /// </summary>
        public IAdapterSettings AdapterSettings { get; private set; }

        /// <summary>
        /// Get the Communication settings
        /// </summary>
        public ICommunicationSettings CommunicationSettings { get; private set; }

        /// <summary>
        /// Creates a copy of the current settings
        /// </summary>
        public IConnectionSettings Clone()
        {
            return new ConnectionSettings((IAdapterSettings)this.AdapterSettings.Clone(), (ICommunicationSettings)this.CommunicationSettings.Clone());
        }

        /// <summary>
        /// Applies the settings for the connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void ApplySettings(IConnection connection)
        {
            this.AdapterSettings.ApplySettings(connection);
            this.CommunicationSettings.ApplySettings(connection);
        }

        public override string ToString()
        {
            return string.Format("{0}, {1}", this.AdapterSettings, this.CommunicationSettings);
        }
    }
}
