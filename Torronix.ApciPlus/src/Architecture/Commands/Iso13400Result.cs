/*
 * Reports an ISO 13400 detection result. The protocol is read on each access from
 * Iso13400NetworkLayer, and the Ethernet configuration is fixed when the object is built, so
 * ToString gives both names.
 */
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.DoIP;

namespace Torronix.ApciPlus.Architecture.Commands
{
    public class Iso13400Result 
    {
        internal Iso13400Result(EthernetConfiguration ethernetConfiguration)
        {
            DetectedEthernetConfiguration = ethernetConfiguration;
        }

        public IProtocol Protocol { get { return Iso13400NetworkLayer.Protocol; } }

        public EthernetConfiguration DetectedEthernetConfiguration { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} (Configuration {1})", Protocol.Name, DetectedEthernetConfiguration);
        }

        /// <summary>
        /// Because the members are explicitly 2 and 3, default(EthernetConfiguration) is 0, which
        /// names neither member.
        /// </summary>
        public enum EthernetConfiguration
        {
            A = 2,
            B = 3
        }
    }
}
