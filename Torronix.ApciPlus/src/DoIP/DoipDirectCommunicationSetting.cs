/*
 * Describes a direct DoIP link to one IP address and exposes it through the generic IP,
 * application-layer and RP1210 settings interfaces. Instances built from an address share the
 * static default application-layer settings. The copy constructor and Clone give each copy its own
 * address object and a cloned set of application-layer settings. ApplySettings forwards to the
 * application-layer settings, which require that they belong to the connection.
 */
namespace Torronix.ApciPlus.DoIP
{
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;

    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
    using Torronix.ApciPlus.Checking;
    using Torronix.ApciPlus.Error;
    using Torronix.ApciPlus.GenericRp1210;

    internal class DoipDirectCommunicationSetting : IIpCommunicationSettings, IApplicationLayerable, IRp1210Settings
    {
        private static readonly string Ipv4DefaultRemoteAddress = IPAddress.Loopback.ToString();
        /// <summary>
        /// The shared default targets the IPv4 loopback address.
        /// </summary>
        private static readonly DoipDirectCommunicationSetting defaultInstance = new DoipDirectCommunicationSetting(IPAddress.Parse(Ipv4DefaultRemoteAddress));
        private readonly DoipApplicationLayerSettings applicationLayerSettings;

        IApplicationTimeable IApplicationLayerable.ApplicationLayerSettings {
            get {
                return ApplicationLayerSettings;
            }
        }

        public DoipApplicationLayerSettings ApplicationLayerSettings {
            get {
                return applicationLayerSettings;
            }
        }

        public DoipDirectCommunicationSetting(IPAddress ipAddress)
        {
            IpAddress = ipAddress;
            // Every instance built here points at the same Default object. Changing its timing or
            // session flag therefore affects all such settings until they are cloned.
            applicationLayerSettings = DoipApplicationLayerSettings.Default;
        }

        public DoipDirectCommunicationSetting(DoipDirectCommunicationSetting other)
        {
            // Rebuilding from the address bytes gives the copy its own IPAddress object. A null
            // address in other throws here.
            IpAddress = other.IpAddress.AddressFamily == AddressFamily.InterNetworkV6
                ? new IPAddress(other.IpAddress.GetAddressBytes(), other.IpAddress.ScopeId)
                : new IPAddress(other.IpAddress.GetAddressBytes());
            applicationLayerSettings = (DoipApplicationLayerSettings)other.ApplicationLayerSettings.Clone();
        }

        public IPAddress IpAddress { get; set; }

        public string Name
        {
            get { return "Doip direct communication settings"; }
        }

        public static DoipDirectCommunicationSetting Default
        {
            get { return defaultInstance; }
        }

        public void ApplySettings(IConnection connection)
        {
            ApplicationLayerSettings.ApplySettings(connection);
        }

        public DoipDirectCommunicationSetting Clone()
        {
            return new DoipDirectCommunicationSetting(this);
        }

        object ISettings.Clone()
        {
            return Clone();
        }

        public IProtocol AdapterProtocol { get { return Iso13400NetworkLayer.Protocol; } }

        public IpVersion IpVersion
        {
            get
            {
                // Only the IPv6 address family gives V6; every other family is reported as V4. A
                // null address throws.
                return IpAddress.AddressFamily == AddressFamily.InterNetworkV6
                    ? IpVersion.V6
                    : IpVersion.V4;
            }
        }

        public IEnumerable<IPAddress> RemoteIpAddresses
        {
            get { return new List<IPAddress> { IpAddress }; }
        }

        List<Rp1210ConnectParameter> IRp1210Settings.GetRp1210ConnectParameters(IProtocol protocol)
        {
            var connectParameters = new List<Rp1210ConnectParameter>();
            // Only the ISO 13400 protocol with a non-null address gets the IPAddress parameter.
            // Any other case returns an empty list, not null.
            if (protocol == Iso13400NetworkLayer.Protocol && IpAddress != null)
            {
                connectParameters.Add(new Rp1210ConnectParameter("IPAddress", IpAddress.ToString()));
            }
            return connectParameters;
        }
    }
}
