/*
 * Supplies the connection settings for the Iso14229 protocol. The object carries no state,
 * ApplySettings leaves the connection untouched, and AdapterProtocol always points at the single
 * shared Iso14229 protocol instance. Cloning therefore just produces another empty instance.
 */
using Newtonsoft.Json;
using System;
using Torronix.ApciPlus.Handlers;

namespace Torronix.ApciPlus.Communication.Iso14229
{
    /// <summary>
    /// Iso14229  communication settings.
    /// </summary>
    class Iso14229Settings : ICommunicationSettings
    {
        /// <summary>
        /// The argument is ignored because the class has no fields to copy; Clone relies on this
        /// constructor to build its copy.
        /// </summary>
        private Iso14229Settings(Iso14229Settings iso14229Settings)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public Iso14229Settings()
        {
        }

        /// <summary>
        /// Function to clone the settings.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new Iso14229Settings(this);
        }

        /// <summary>
        /// Returns a descriptive name for the protocol.
        /// </summary>
        public string Name
        {
            get { return "Iso14229 settings"; }
        }

        /// <summary>
        /// No special settings necessary
        /// </summary>
        /// <param name="connection"></param>
        public void ApplySettings(IConnection connection)
        {
            // No Settings
        }

        /// <summary>
        /// Get the application layer with the registered settings.
        /// </summary>
        public IProtocol AdapterProtocol
        {
            // Every settings instance returns the same shared protocol object from
            // ApplicationLayer.Iso14229.
            get { return ApplicationLayer.Iso14229.Protocol; }
        }

        /// <summary>
        /// Convert instance to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns an empty string, unlike Name, which gives the fixed descriptive text.
            return "";
        }
    }
}
