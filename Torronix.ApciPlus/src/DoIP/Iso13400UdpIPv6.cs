namespace Torronix.ApciPlus.DoIP
{
    using Torronix.ApciPlus.Communication;

    /// <summary>
    /// Implements an object of the <see cref="IProtocol"/> interface to access the 
    /// DoIP vehicle discovery (IPv6) protocol.
    /// </summary>
    /// <remarks>
    /// This class is implemented as a Singleton.
    /// </remarks>
    internal class Iso13400UdpIPv6 : Iso13400Udp
    {
        /// <summary>
        /// The singleton instance of this class.
        /// </summary>
        private static readonly Iso13400UdpIPv6 Instance = new Iso13400UdpIPv6();

        /// <summary>
        /// Prevents a default instance of the Iso13400UdpIPv6 class from being created.
        /// </summary>
        private Iso13400UdpIPv6()
        {
        }

        /// <summary>
        /// Gets the only instance of the Iso13400UdpIPv6 class.
        /// </summary>
        public static Iso13400UdpIPv6 Protocol
        {
            get
            {
                return Instance;
            }
        }

        /// <summary>
        /// Gets the short name of the protocol.
        /// </summary>
        public override string Name
        {
            get
            {
                return "ISO 13400 UDP IPv6";
            }
        }

        /// <summary>
        /// Gets the description of the protocol.
        /// </summary>
        public override string Description
        {
            get
            {
                return "DoIP vehicle discovery (IPv6)";
            }
        }

        /// <summary>
        /// Gets this object represented as string.
        /// </summary>
        /// <returns>The <see cref="Name"/> of this object.</returns>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
