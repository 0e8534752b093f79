/*
 * Formats raw DoIP UDP datagrams for logging. The base class holds the bytes and either a full
 * endpoint or just an address, and the receive and send subclasses supply the direction word. Each
 * line shows the address, the port, the payload type decoded from the header and the payload bytes
 * in hex.
 */
namespace Torronix.ApciPlus.DoIP {
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    using Torronix.ApciPlus.DoIP.Iso13400;
    using Torronix.ApciPlus.Utilities;

    internal abstract class UdpMessage {
        private readonly IPEndPoint endPoint;
        private readonly IPAddress ipAddress;
        private readonly byte[] data;

        protected UdpMessage(IPEndPoint endPoint, byte[] data) {
            this.endPoint = endPoint;
            this.data = data;
        }

        protected UdpMessage(IPAddress ipAddress, byte[] data) {
            this.ipAddress = ipAddress;
            this.data = data;
        }

        protected string Format(string direction) {
            // An endpoint takes precedence over a bare address. With only an address the port
            // prints as N/A, and with neither, both print N/A.
            var ip = endPoint != null ? endPoint.Address.ToString() : (ipAddress != null ? ipAddress.ToString() : "N/A");
            var port = endPoint != null ? endPoint.Port.ToString() : "N/A";

            // Bytes 2 and 3 hold the payload type, and the payload starts after the 8-byte header.
            // For 02 FD 00 04 00 00 00 01 AA, the type value is 0x0004 and the hex list is just
            // [aa].
            return String.Format(
                "UDP {0} (IP: {1}, port: {2}) {3} [{4}]",
                direction, ip, port, GetPayloadTypeString(this.data.Skip(2).Take(2).ToArray()), FormattedArray<byte>.Format("{0:x2}", this.data.Skip(8).ToArray()));
        }

        private string GetPayloadTypeString(byte[] payloadTypeBytes) {
            return ((PayloadType)BitConverterEx.ToUInt64(payloadTypeBytes, 0, 2, true)).ToString();
        }
    }

    internal class UdpRcvMessage : UdpMessage {
        public UdpRcvMessage(IPEndPoint endPoint, byte[] data)
            : base(endPoint, data) {
        }

        public UdpRcvMessage(IPAddress ipAddress, byte[] data)
            : base(ipAddress, data) {
        }

        public override string ToString() {
            return this.Format("RCV");
        }
    }

    internal class UdpSndMessage : UdpMessage {
        public UdpSndMessage(IPEndPoint endPoint, byte[] data)
            : base(endPoint, data) {
        }

        public UdpSndMessage(IPEndPoint endPoint, System.Collections.Generic.IEnumerable<byte> data)
            : this(endPoint, data.ToArray()) {
        }

        public UdpSndMessage(IPAddress ipAddress, byte[] data)
            : base(ipAddress, data) {
        }

        public override string ToString() {
            return this.Format("SND");
        }
    }
}
