/*
 * Immutable snapshot of one DoIP connection: whether it is connected, the remote IP address and
 * the routing activation response code. All three are fixed at construction.
 */
namespace Torronix.ApciPlus.DoIP {
    using System.Net;

    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.DoIP.Iso13400.Messages;

    internal class DoipConnectionStatus : IDoipConnectionStatus {
        private readonly bool isConnected;
        private readonly IPAddress remoteIpAddress;
        private readonly RoutingActivationResponseCode routingActivationStatus;

        public DoipConnectionStatus(bool isConnected, IPAddress remoteIpAddress, RoutingActivationResponseCode routingActivationStatus) {
            this.isConnected = isConnected;
            this.remoteIpAddress = remoteIpAddress;
            // Values are stored as given; a null remote address is not rejected here.
            this.routingActivationStatus = routingActivationStatus;
        }

        public bool IsConnected {
            get {
                return this.isConnected;
            }
        }

        public IPAddress RemoteIpAddress {
            get {
                return this.remoteIpAddress;
            }
        }

        public RoutingActivationResponseCode RoutingActivationStatus {
            get {
                return this.routingActivationStatus;
            }
        }
    }
}
