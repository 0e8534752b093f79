// Stands in for the Vocom II dongle's SLP service announcements (the properties Torronix.Apis.VciService's SlpParser reads), sent by unicast UDP to the address the app's VciDeviceFinder listens on.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Vehicle
{
    /// <summary>
    /// Once started, a background thread sends one SLP advertisement per second to a fixed
    /// endpoint. Each packet is rebuilt so that the device name, firmware and the server's in-use
    /// state are current, and each gets the next transaction id. Packet fills in the header's
    /// three-byte length field last, once the whole body is known.
    /// </summary>
    public class SlpAnnouncer
    {
        private readonly DongleData dongle;
        private readonly IPAddress address;
        private readonly IPEndPoint target;
        private readonly DongleServer server;

        public SlpAnnouncer(DongleData dongle, IPAddress address, IPEndPoint target, DongleServer server)
        {
            this.dongle = dongle;
            this.address = address;
            this.target = target;
            this.server = server;
        }

        public void Start()
        {
            new Thread(() =>
            {
                using var udp = new UdpClient(new IPEndPoint(address.AddressFamily == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0));
                for (ushort xid = 1; ; xid++)
                {
                    byte[] packet = Packet(xid);
                    udp.Send(packet, packet.Length, target);
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true, Name = "SLP announcements" }.Start();
        }

        /// <summary>An SLPv2 service advertisement (function 11) whose attribute list carries the dongle's state as (key=value) pairs.</summary>
        private byte[] Packet(ushort xid)
        {
            var attributes = new Dictionary<string, string>
            {
                ["SerialNumber"] = dongle.SerialNumber, ["DeviceId"] = dongle.SerialNumber, ["PairedTester"] = string.Empty, ["PairingKey"] = string.Empty,
                ["Kl15"] = "1", ["Kl30"] = "1", ["DeviceName"] = Convert.ToHexString(Encoding.UTF8.GetBytes(dongle.Name)),
                ["DeviceVariant"] = dongle.Variant.ToString(), ["DeviceStatus"] = server.InUse ? "Diagnosis" : "Idle", ["ConnectionType"] = "Infra",
                ["WlanSignalStrength"] = "00:00:00:00:00:01=70", ["WlanMac"] = "00:00:00:00:00:02", ["IP"] = address.ToString(), ["IP6"] = "::1",
                ["PackageDate"] = "2026-01-01", ["PackageVersion"] = dongle.Firmware, ["VersionBootImage"] = dongle.Firmware, ["VersionAppImage"] = dongle.Firmware,
                ["UpdateStatusBoot"] = "0", ["UpdateStatusApp"] = "0", ["CurrentImageBoot"] = "1", ["CurrentImageApp"] = "1", ["UpdateFrequency"] = "0", ["HWVerProduct"] = "3",
            };
            var list = new StringBuilder();
            foreach (var pair in attributes)
            {
                list.Append(list.Length > 0 ? "," : string.Empty).Append('(').Append(pair.Key).Append('=').Append(pair.Value).Append(')');
            }

            byte[] url = Encoding.ASCII.GetBytes($"service:vci://{address}");
            byte[] scope = Encoding.ASCII.GetBytes("DEFAULT");
            byte[] attrs = Encoding.ASCII.GetBytes(list.ToString());
            var body = new List<byte>();
            void Add(byte[] field) { body.Add((byte)(field.Length >> 8)); body.Add((byte)field.Length); body.AddRange(field); }
            Add(url);
            Add(scope);
            Add(attrs);
            body.Add(0); // no authentication blocks
            var packet = new List<byte> { 2, 11, 0, 0, 0, 0x20, 0x00, 0, 0, 0, (byte)(xid >> 8), (byte)xid, 0, 2, (byte)'e', (byte)'n' };
            packet.AddRange(body);
            int length = packet.Count;
            packet[2] = (byte)(length >> 16);
            packet[3] = (byte)(length >> 8);
            packet[4] = (byte)length;
            return packet.ToArray();
        }
    }
}
