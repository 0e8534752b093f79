/*
 * Adapts a DoIP vehicle into IP communication settings. The remote addresses and the IP version
 * are read from the vehicle's entries each time they are requested. Applying these settings to a
 * connection does nothing.
 */
namespace Torronix.ApciPlus.DoIP {
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.DoIP.Entities;

    internal class DoipVehicleCommunicationSettings : IIpCommunicationSettings {
        private readonly IDoipVehicle doipVehicle;

        public DoipVehicleCommunicationSettings(IDoipVehicle doipVehicle) {
            this.doipVehicle = doipVehicle;
        }

        public IDoipVehicle DoipVehicle {
            get {
                return this.doipVehicle;
            }
        }

        public object Clone() {
            // The clone shares the same vehicle object, so both copies see any change to its
            // entries.
            return new DoipVehicleCommunicationSettings(this.DoipVehicle);
        }

        public string Name => "Doip vehicle communication settings";

        public void ApplySettings(IConnection connection) {
        }

        public IProtocol AdapterProtocol { get { return Iso13400NetworkLayer.Protocol; } }
        public IpVersion IpVersion {
            get {
                var ipAdapter = this.doipVehicle.FirstOrDefault();
                // The version follows the first entry only. An empty vehicle, or an IPv4 first
                // entry, gives V4 even when later entries are IPv6.
                if (ipAdapter != null && ipAdapter.Ip.AddressFamily == AddressFamily.InterNetworkV6) {
                    return IpVersion.V6;
                }
                
                return IpVersion.V4;
            }
        }

        public IEnumerable<IPAddress> RemoteIpAddresses {
            get { return this.doipVehicle.Select(d => d.Ip); }
        }
    }
}
