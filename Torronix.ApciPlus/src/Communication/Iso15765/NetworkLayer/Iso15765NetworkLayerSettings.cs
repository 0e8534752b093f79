/*
 * Holds the network-layer options for a connection: the address converter, plus the block size and
 * minimum separation time used for flow control. ApplySettings pushes them to the adapter, but
 * only for the settings object the connection already owns. It first sets all adapter filters to
 * discard, then passes the converter's filter, and finally hands the flow-control values to the
 * network layer. Clone makes an independent copy whose converter is cloned as well.
 */
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer;
using Torronix.ApciPlus.Handlers.Iso15765.NetworkLayer.Rp1210;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Communication.Iso15765.NetworkLayer
{
    /// <summary>
    /// Communication settings for ISO 15765-2 in the Network Layer.
    /// </summary>
    public class Iso15765NetworkLayerSettings : IIso15765NetworkLayerSettings
    {
        /// <summary>
        /// Shared by Default and by every Iso15765OnIsoCanSettings built with its default
        /// constructor, so a change made to it affects all of them.
        /// </summary>
        private static readonly Iso15765NetworkLayerSettings DefaultInstance = new Iso15765NetworkLayerSettings();

        internal static Logging.DoubleLog log = new Logging.DoubleLog(typeof(Iso15765NetworkLayerSettings));

        /// <summary>
        /// Gets the default settings.
        /// </summary>
        /// <value>The default.</value>
        public static Iso15765NetworkLayerSettings Default
        {
            get
            {
                return DefaultInstance;
            }
        }

        /// <summary>
        /// Gets the adapter protocol these settings applies to.
        /// </summary>
        /// <value>The adapter protocol this settings applies to.</value>
        public IProtocol AdapterProtocol
        {
            get
            {
                return Communication.Iso15765NetworkLayer.Protocol;
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        object ISettings.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Gets the name of this communication settings.
        /// </summary>
        /// <value>The name of this communication settings.</value>
        public string Name
        {
            get
            {
                return "ISO 15765-2 (network layer settings)";
            }
        }

        /// <summary>
        /// Gets or sets the number of Flow Control N_PDUs before next Flow Control is requested.
        /// </summary>
        /// <value>The remote number of Flow Control N_PDUs before next Flow Control is requested.</value>
        public byte BlockSize { get; set; }

        /// <summary>
        /// Gets or sets the transmission delay between two consecutive frames for the receiving device (minimum SeparationTime).
        /// </summary>
        /// <value>The remote transmission delay between two consecutive frames for the receiving device (minimum SeparationTime).</value>
        public byte SeparationTimeMin { get; set; }

        /// <summary>
        /// Gets or sets the ISO 15765 address converter.
        /// </summary>
        /// <value>The ISO 15765 address converter.</value>
        public IIso15765AddressConverter AddressConverter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765NetworkLayerSettings"/> class.
        /// </summary>
        public Iso15765NetworkLayerSettings()
        {
            // BlockSize and SeparationTimeMin stay at 0 unless they are set.
            AddressConverter = new Iso15765AddressConverter();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765NetworkLayerSettings"/> class.
        /// </summary>
        /// <param name="addressConverter">The ISO 15765 address converter.</param>
        public Iso15765NetworkLayerSettings(IIso15765AddressConverter addressConverter)
        {
            // A null converter is replaced with a default one, so AddressConverter is not null
            // after either constructor.
            if (addressConverter == null)
            {
                addressConverter = new Iso15765AddressConverter();
            }
            AddressConverter = addressConverter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765NetworkLayerSettings"/> instance as a deep copy from another instance.
        /// </summary>
        /// <param name="other">The other instance to copy.</param>
        public Iso15765NetworkLayerSettings(Iso15765NetworkLayerSettings other)
        {
            // The converter is cloned so the copy can be changed without affecting the source.
            AddressConverter = (IIso15765AddressConverter)other.AddressConverter.Clone();
            BlockSize = other.BlockSize;
            SeparationTimeMin = other.SeparationTimeMin;
        }

        /// <summary>
        /// Applies these settings to the adapter for the specified connection.
        /// </summary>
        /// <param name="connection">The connection to apply the settings on.</param>
        public void ApplySettings(IConnection connection)
        {
            Iso15765.IIso15765Settings iso15765Settings = connection.Settings.CommunicationSettings as Iso15765.IIso15765Settings;
            Check.NotNull.Require(log, iso15765Settings, "connection.Settings.CommunicationSettings as IIso15765Settings");
            // The == compares references, so a clone of the connection's settings fails this check
            // even when its values are identical.
            Check.Require(log, iso15765Settings.NetworkLayerSettings == this, "connection.Settings", "You can only apply a setting that the connection already owns.");

            // Null means no network layer is available for this connection, and then nothing is
            // applied.
            ICommunicationServices networkLayer = CommunicationBroker.Instance.CheckForIso157652Internal(connection);
            if (networkLayer == null)
            {
                return;
            }

            NetworkLayerHandler nlHandler = networkLayer as NetworkLayerHandler;
            if (nlHandler != null)
            {
                IMessageFilterApplicator messageFilterApplicator = connection.Info as IMessageFilterApplicator;
                if (messageFilterApplicator != null)
                {
                    // First put all filters to "block"...
                    short ret = nlHandler.FrameHandler.Rp1210Connection.SendCommand((short)Rp1210.Command.SetAllFilterStatesToDiscard, new byte[0], 0);
                    // A non-zero return throws before the pass filter and the flow control are
                    // applied.
                    if (ret != 0)
                    {
                        throw new System.Exception(string.Format("SendCommand(SetAllFilterStatesToDiscard) returned {0}", ret));
                    }

                    // ...then set "allow" (pass) for the new filter
                    messageFilterApplicator.ApplyFilter(AddressConverter.Iso15765AdressFilter);
                }
            }

            // Flow control is set whether or not the filter step ran, as long as the layer
            // supports it.
            IGenericFlowControl flowControl = networkLayer as IGenericFlowControl;
            if (flowControl != null)
            {
                flowControl.Change(BlockSize, SeparationTimeMin);
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public new IIso15765NetworkLayerSettings Clone()
        {
            return new Iso15765NetworkLayerSettings(this);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            if (AddressConverter == null)
            {
                return "";
            }
            else
            {
                return AddressConverter.ToString();
            }
        }
    }
}
