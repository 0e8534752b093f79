/*
 * Fixed settings for ISO 13400 over UDP on IPv4. They hold no state, so Clone and Default both
 * return a new empty instance, ApplySettings changes nothing on the connection, and
 * AdapterProtocol points at the IPv4 UDP protocol.
 */
using System;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.DoIP.Iso13400
{
    internal class Iso13400UdpIPv4Settings : ICommunicationSettings
    {
        #region Implementation of ICloneable

        public object Clone()
        {
            return new Iso13400UdpIPv4Settings();
        }

        #endregion

        #region Implementation of ISettings

        public string Name
        {
            get { return "ISO 13400 UDP (settings)"; }
        }

        public void ApplySettings(IConnection connection)
        {
        }

        #endregion

        #region Implementation of ICommunicationSettings

        public IProtocol AdapterProtocol
        {
            get { return Torronix.ApciPlus.DoIP.Iso13400UdpIPv4.Protocol; }
        }

        #endregion

        public static ICommunicationSettings Default
        {
            get { return new Iso13400UdpIPv4Settings(); }
        }
    }
}
