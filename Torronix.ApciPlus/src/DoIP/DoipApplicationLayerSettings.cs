/*
 * Holds the DoIP application-layer options, a timing parameter set and the automatic
 * session-handling flag, and pushes them onto a connection's diagnostic services. A shared Default
 * instance exists, and every DoipDirectCommunicationSetting built from an address starts with it.
 * ApplySettings accepts only the instance already held by the connection's own direct settings.
 */
namespace Torronix.ApciPlus.DoIP {
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;

    internal class DoipApplicationLayerSettings : IApplicationTimeable, Communication.ISettings {
        private static readonly DoipApplicationLayerSettings DefaultInstance = new DoipApplicationLayerSettings();
        internal static  Logging.DoubleLog log = new Logging.DoubleLog(typeof(DoipApplicationLayerSettings));
        private TimingParameters timingParameters = new TimingParameters(true);
        private bool automaticallyHandleTesterPresent = true;

        public DoipApplicationLayerSettings() {
        }

        public DoipApplicationLayerSettings(DoipApplicationLayerSettings other) {
            AutomaticSessionHandling = other.AutomaticSessionHandling;
            SetTiming(other.GetTiming());
        }

        public object Clone() {
            return new DoipApplicationLayerSettings(this);
        }

        /// <summary>
        /// Stores the new timing set and returns the one it replaced, so a caller can put the old
        /// one back later.
        /// </summary>
        public TimingParameters SetTiming(TimingParameters param) {
            TimingParameters returnValue = timingParameters;
            timingParameters = param;
            return returnValue;
        }

        public TimingParameters GetTiming() {
            return timingParameters;
        }

        /// <summary>
        /// Defaults to true through the field initializer. ApplySettings copies it to the
        /// diagnostic services.
        /// </summary>
        public bool AutomaticSessionHandling {
            get {
                return automaticallyHandleTesterPresent;
            }
            set {
                automaticallyHandleTesterPresent = value;
            }
        }

        public static DoipApplicationLayerSettings Default {
            get {
                return DefaultInstance;
            }
        }

        public string Name => "DoIP (application layer settings)";

        public void ApplySettings(Communication.IConnection connection) {
            // The cast throws InvalidCastException when the connection's communication settings
            // are not DoipDirectCommunicationSetting, and that happens before the ownership check
            // runs.
            Checking.Check.Require(
                log,
                ((DoipDirectCommunicationSetting)connection.Settings.CommunicationSettings).ApplicationLayerSettings == this,
                "connection.Settings",
                "You can only apply a setting that the connection already owns.");

            var diagnosticServices = CommunicationBroking.CommunicationBroker.Instance.CheckForIso14229Internal(connection);
            // When the broker finds no ISO 14229 services for the connection, nothing is applied
            // and no error is raised.
            if (diagnosticServices == null) return;
            
            diagnosticServices.AutomaticSessionHandling = AutomaticSessionHandling;
            diagnosticServices.SetTiming(timingParameters);
        }
    }
}
