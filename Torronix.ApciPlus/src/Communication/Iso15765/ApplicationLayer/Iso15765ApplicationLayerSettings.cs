/*
 * Holds the application-layer options for a diagnostic connection: automatic flow control,
 * automatic tester present (session handling), the number of simultaneous physical requests, the
 * pause between link control commands, and the timing parameters. Values start from the field
 * initializers and are carried over by the copy constructor. ApplySettings pushes all five onto
 * the connection's diagnostic services, but only for the object the connection already owns.
 */
using Torronix.ApciPlus.CommunicationBroking;
using Torronix.ApciPlus.Checking;

namespace Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer
{
    /// <summary>
    /// Communication settings for ISO 15765-2 in the Application Layer (ISO 14229).
    /// </summary>
    public class Iso15765ApplicationLayerSettings : IApplicationTimeable, IIso15765ApplicationLayerSettings
    {
        /// <summary>
        /// Shared by Default and by every default-built Iso15765OnIsoCanSettings, so a change made
        /// to it reaches all of them.
        /// </summary>
        private static readonly Iso15765ApplicationLayerSettings DefaultInstance = new Iso15765ApplicationLayerSettings();

        internal static Logging.DoubleLog log = new Logging.DoubleLog(typeof(Iso15765ApplicationLayerSettings));

        #region constructors

        /// <summary>
        /// Internal, so other assemblies start from Default or from the copy constructor; all
        /// fields keep their initial values.
        /// </summary>
        internal Iso15765ApplicationLayerSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Iso15765ApplicationLayerSettings"/> instance as a deep copy from another instance.
        /// </summary>
        /// <param name="other">The other instance to copy.</param>
        public Iso15765ApplicationLayerSettings(Iso15765ApplicationLayerSettings other)
        {
            this.AutomaticFlowControl = other.AutomaticFlowControl;
            this.AutomaticSessionHandling = other.AutomaticSessionHandling;
            // Runs after the field initializers, so the initial timing object is replaced by
            // whatever GetTiming returns on the other instance.
            this.SetTiming(other.GetTiming());
            this.SimultaneousPhysicalRequestsMax = other.SimultaneousPhysicalRequestsMax;
            this.LinkControlTransmissionPauseMs = other.LinkControlTransmissionPauseMs;
        }

        /// <summary>
        /// Creates a shallow copy of this instance.
        /// </summary>
        public object Clone()
        {
            return new Iso15765ApplicationLayerSettings(this);
        }

        #endregion

        /// <summary>
        /// Gets the default settings.
        /// </summary>
        /// <value>The default.</value>
        public static Iso15765ApplicationLayerSettings Default
        {
            get
            {
                return DefaultInstance;
            }
        }
        

		/// <summary>
		/// 300 ms by default; passed to the diagnostic services in ApplySettings.
		/// </summary>
		private uint linkControlTransmissionPauseMs = 300;

		/// <summary>
		/// Five by default; passed to the diagnostic services in ApplySettings.
		/// </summary>
		private ushort simultaneousPhysicalRequestsMax = 5;

		private bool automaticFlowControl = true;

		/// <summary>
		/// Backs AutomaticSessionHandling.
		/// </summary>
		private bool automaticallyHandleTesterPresent = true;

		/// <summary>
		/// Default timing object, replaced through SetTiming or by the copy constructor.
		/// </summary>
		private TimingParameters timingParameters = new TimingParameters(true);

		#region Uds.UdsTimingParameters.IUdsTimingParameters Members

		/// <summary>
		/// Sets the current stored timing parameters.
		/// </summary>
		/// <param name="param">The new timing parameters to store.</param>
		/// <returns>The current stored timing parameters.</returns>
		public TimingParameters SetTiming(TimingParameters param)
        {
            // Returns the object being replaced, so a caller can restore it later by passing that
            // value to SetTiming again.
            TimingParameters previous = timingParameters;
            timingParameters = param;
            return previous;
        }

        /// <summary>
        /// Gets the current stored timing parameters.
        /// </summary>
        /// <returns>The current timing parameters.</returns>
        public TimingParameters GetTiming()
        {
            return timingParameters;
        }

        /// <summary>
        /// Gets or sets a value indicating whether tester present should be automatically sent (on functional address) in the background as a above internal timing.
        /// </summary>
        /// <value><c>true</c> if tester present should be automatically sent; otherwise, <c>false</c>.</value>
        public bool AutomaticSessionHandling
        {
            get
            {
                return automaticallyHandleTesterPresent;
            }
            set
            {
                automaticallyHandleTesterPresent = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether flow control should be automatically be activated. (Diagnostic flow controls are automatically sent in transmit and reception).
        /// </summary>
        /// <value><c>true</c> if automatic flow control; otherwise, <c>false</c>.</value>
        public bool AutomaticFlowControl
        {
            get
            {
                return automaticFlowControl;
            }
            set
            {
                automaticFlowControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of different transmission on physical addresses that is allowed during the same time.
        /// </summary>
        /// <value>The maximum number of different transmission on physical addresses during the same time.</value>
        public ushort SimultaneousPhysicalRequestsMax
        {
            get
            {
                return simultaneousPhysicalRequestsMax;
            }
            set
            {
                simultaneousPhysicalRequestsMax = value;
            }
        }

        /// <summary>
        /// Gets or sets the pause time in milliseconds between different link control command (for instance mode change) due to timing constraints in ECUs.
        /// </summary>
        /// <value>The pause time in milliseconds between different link control command.</value>
        public uint LinkControlTransmissionPauseMs
        {
            get
            {
                return linkControlTransmissionPauseMs;
            }
            set
            {
                linkControlTransmissionPauseMs = value;
            }
        }

		#endregion

		/// <summary>
		/// Gets the name of this communication settings.
		/// </summary>
		/// <value>The name of this communication settings.</value>
		public string Name
        {
            get
            {
                return "ISO 15765 (application layer settings)";
            }
        }

        /// <summary>
        /// Applies these settings to the adapter for the specified connection.
        /// </summary>
        /// <param name="connection">The connection to apply the settings on.</param>
        public void ApplySettings(IConnection connection)
        {
            // The hard cast throws InvalidCastException when the connection's settings are not
            // IIso15765Settings. Otherwise == requires this exact object, so a clone with the same
            // values fails the check.
            Check.Require(log, (((Communication.Iso15765.IIso15765Settings)connection.Settings.CommunicationSettings).ApplicationLayerSettings == this), "connection.Settings", "You can only apply a setting that the connection already owns.");

            // Null means no diagnostic services exist for this connection, and then nothing is
            // applied.
            IDiagnosticServices udsService = CommunicationBroker.Instance.CheckForIso14229Internal(connection);
            if (udsService == null)
            {
                return;
            }

            // All five values are set on the services together, and the timing object is handed
            // over as it is stored.
            udsService.AutomaticFlowControl = automaticFlowControl;
            udsService.AutomaticSessionHandling = AutomaticSessionHandling;
            udsService.LinkControlTransmissionPauseMs = linkControlTransmissionPauseMs;
            udsService.SimultaneousPhysicalRequestsMax = simultaneousPhysicalRequestsMax;
            udsService.SetTiming(this.timingParameters);
        }
	}
}
