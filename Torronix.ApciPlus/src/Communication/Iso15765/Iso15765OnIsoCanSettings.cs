/*
 * Bundles a network-layer settings object and an application-layer settings object into the ISO
 * 15765 settings a connection uses. The default constructor shares the two layers' Default
 * instances, and the two-argument constructor keeps the objects it is given. Only the copy
 * constructor and Clone make independent clones. ApplySettings does nothing here; each layer
 * object has an ApplySettings of its own.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Communication.Iso15765
{
    /// <summary>
    /// Communication settings for ISO 15765
    /// </summary>
    public class Iso15765OnIsoCanSettings : IIso15765Settings, IApplicationLayerable
    {
        /// <summary>
        /// Per-instance log used by the null checks in the constructors.
        /// </summary>
        readonly Logging.DoubleLog log = new Logging.DoubleLog("Iso15765OnIsoCanSettings");

        /// <summary>
        /// Built with the default constructor, so it also shares the layers' Default instances.
        /// </summary>
        private static readonly Iso15765OnIsoCanSettings DefaultInstance = new Iso15765OnIsoCanSettings();

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>The default.</value>
        public static Iso15765OnIsoCanSettings Default
        {
            get
            {
                return DefaultInstance;
            }
        }

        private Iso15765NetworkLayerSettings networkLayerSettings;
        private Iso15765ApplicationLayerSettings applicationLayerSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765OnIsoCanSettings" />.
        /// using the default settings
        /// </summary>
        public Iso15765OnIsoCanSettings()
        {
            // These are references, not copies: changing the layers of a default-built object
            // changes Iso15765NetworkLayerSettings.Default and
            // Iso15765ApplicationLayerSettings.Default for every user.
            this.networkLayerSettings = Torronix.ApciPlus.Communication.Iso15765.NetworkLayer.Iso15765NetworkLayerSettings.Default;
            this.applicationLayerSettings = Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer.Iso15765ApplicationLayerSettings.Default;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765OnIsoCanSettings" />.
        /// with user defined settings
        /// </summary>
        /// <param name="networkLayerSettings">the network layer settings</param>
        /// <param name="applicationLayerSettings">the application layer settings</param>
        public Iso15765OnIsoCanSettings(Iso15765NetworkLayerSettings networkLayerSettings, ApplicationLayer.Iso15765ApplicationLayerSettings applicationLayerSettings)
        {
            Check.NotNull.Require(log, networkLayerSettings, "networkLayerSettings");
            Check.NotNull.Require(log, applicationLayerSettings, "applicationLayerSettings");
            // The given objects are stored without cloning, so the caller still shares them.
            this.networkLayerSettings = networkLayerSettings;
            this.applicationLayerSettings = applicationLayerSettings;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765OnIsoCanSettings"/> instance as a deep copy from another instance.
        /// </summary>
        /// <param name="other">The other instance to copy.</param>
        public Iso15765OnIsoCanSettings(Iso15765OnIsoCanSettings other)
        {
			Check.NotNull.Require(log, other, "other");

			// Each layer is cloned, so the copy's converter and application values can change
			// without touching the source.
			networkLayerSettings = (Iso15765NetworkLayerSettings)other.NetworkLayerSettings.Clone();
			applicationLayerSettings = (ApplicationLayer.Iso15765ApplicationLayerSettings)other.ApplicationLayerSettings.Clone();
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public new IIso15765Settings Clone()
        {
            return new Iso15765OnIsoCanSettings(this);
        }

        /// <summary>
        /// Gets the name of this communication settings
        /// </summary>
        /// <value>The name of this communication settings.</value>
        public string Name
        {
            get
            {
                return "ISO 15765 (settings)";
            }
        }

        /// <summary>
        /// Apply this settings to a connection
        /// </summary>
        /// <param name="connection">the connection to apply settings on</param>
        public void ApplySettings(IConnection connection)
        {
        }

        /// <summary>
        /// Gets the adapter protocol this settings applies to.
        /// </summary>
        /// <value>The adapter protocol this settings applies to.</value>
        public IProtocol AdapterProtocol
        {
            get
            {
                // Reports the data link protocol, whereas the network-layer settings report the
                // ISO 15765 network layer protocol.
                return Iso11898DataLinkLayer.Protocol;
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        object ISettings.Clone()
        {
            return this.Clone();
        }

        #region IIso15765Settings Members

        /// <summary>
        /// ISO 15765-2 Network Layer settings.
        /// </summary>
        /// <value>The network layer settings.</value>
        public IIso15765NetworkLayerSettings NetworkLayerSettings
        {
            get
            {
                return networkLayerSettings;
            }
        }

        /// <summary>
        /// Application layer (diagnostics) settings from <see cref="IApplicationLayerable"/> interface.
        /// </summary>
        /// <value>The application layer settings.</value>
        IApplicationTimeable IApplicationLayerable.ApplicationLayerSettings
        {
            // The stored object is an Iso15765ApplicationLayerSettings, which implements
            // IApplicationTimeable, so this cast succeeds for every instance built here.
            get { return (IApplicationTimeable)ApplicationLayerSettings; }
        }

        /// <summary>
        /// ISO 14229 Application Layer settings.
        /// </summary>
        /// <value>The application layer settings.</value>
        public IIso15765ApplicationLayerSettings ApplicationLayerSettings
        {
            get
            {
                return applicationLayerSettings;
            }
        }
        #endregion
       
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (networkLayerSettings == null)
            {
                return "";
            }
            else
            {
                // Goes through the network settings to the converter; with the default formats
                // this gives CANID=18da.
                return networkLayerSettings.ToString();
            }
        }
    }
}
