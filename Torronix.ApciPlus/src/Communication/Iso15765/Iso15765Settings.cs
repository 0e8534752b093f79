/*
 * Communication settings for diagnostics on the ISO 15765 protocol of an adapter: a network-layer
 * settings object and an application-layer settings object. The default constructor shares the
 * two layers' Default instances, the two-argument constructor keeps the objects it is given, and
 * the copy constructor and Clone make independent clones. ApplySettings applies both layers to the
 * connection, the network layer first.
 */
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Communication.Iso15765
{
    /// <summary>
    /// Communication settings for ISO 15765 handled by the adapter's ISO 15765 protocol.
    /// </summary>
    public class Iso15765Settings : IIso15765Settings, IApplicationLayerable
    {
        readonly Logging.DoubleLog log = new Logging.DoubleLog("Iso15765Settings");

        private static readonly Iso15765Settings DefaultInstance = new Iso15765Settings();

        private readonly Iso15765NetworkLayerSettings networkLayerSettings;
        private readonly Iso15765ApplicationLayerSettings applicationLayerSettings;

        /// <summary>
        /// Gets the default.
        /// </summary>
        public static Iso15765Settings Default
        {
            get
            {
                return DefaultInstance;
            }
        }

        /// <summary>
        /// Initializes a new instance using the default settings of both layers.
        /// </summary>
        public Iso15765Settings()
        {
            this.networkLayerSettings = Iso15765NetworkLayerSettings.Default;
            this.applicationLayerSettings = Iso15765ApplicationLayerSettings.Default;
        }

        /// <summary>
        /// Initializes a new instance with user defined settings.
        /// </summary>
        public Iso15765Settings(Iso15765NetworkLayerSettings networkLayerSettings, Iso15765ApplicationLayerSettings applicationLayerSettings)
        {
            Check.NotNull.Require(log, networkLayerSettings, "networkLayerSettings");
            Check.NotNull.Require(log, applicationLayerSettings, "applicationLayerSettings");
            this.networkLayerSettings = networkLayerSettings;
            this.applicationLayerSettings = applicationLayerSettings;
        }

        /// <summary>
        /// Initializes a new instance as a deep copy from another instance.
        /// </summary>
        public Iso15765Settings(Iso15765Settings other)
        {
            Check.NotNull.Require(log, other, "other");
            this.networkLayerSettings = (Iso15765NetworkLayerSettings)other.NetworkLayerSettings.Clone();
            this.applicationLayerSettings = (Iso15765ApplicationLayerSettings)other.ApplicationLayerSettings.Clone();
        }

        public IIso15765Settings Clone()
        {
            return new Iso15765Settings(this);
        }

        object ISettings.Clone()
        {
            return this.Clone();
        }

        public string Name
        {
            get
            {
                return "ISO 15765 (settings)";
            }
        }

        public IProtocol AdapterProtocol
        {
            get
            {
                return Iso15765NetworkLayer.Protocol;
            }
        }

        public void ApplySettings(IConnection connection)
        {
            this.networkLayerSettings.ApplySettings(connection);
            this.applicationLayerSettings.ApplySettings(connection);
        }

        public IIso15765NetworkLayerSettings NetworkLayerSettings
        {
            get
            {
                return networkLayerSettings;
            }
        }

        public IIso15765ApplicationLayerSettings ApplicationLayerSettings
        {
            get
            {
                return applicationLayerSettings;
            }
        }

        IApplicationTimeable IApplicationLayerable.ApplicationLayerSettings
        {
            get { return applicationLayerSettings; }
        }

        public override string ToString()
        {
            return networkLayerSettings.ToString();
        }
    }
}
