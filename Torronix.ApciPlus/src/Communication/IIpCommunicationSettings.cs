using System.Collections.Generic;
using System.Net;

namespace Torronix.ApciPlus.Communication
{
    /// <summary>
    /// Communication settings for IP based connections.
    /// </summary>
    public interface IIpCommunicationSettings : ICommunicationSettings
    {
        /// <summary>
        /// Get the ip version to use, either ipv4 or ipv6.
        /// Default value = ipv4
        /// </summary>
        IpVersion IpVersion { get; }

        /// <summary>
        /// Remote addresses to communicate with. They are expected to match IpVersion.
        /// </summary>
        IEnumerable<IPAddress> RemoteIpAddresses { get; }
    }
}
