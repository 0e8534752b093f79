using System.Net;
using System.Text;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Model;
using Torronix.Apis.VciService.SlpParser;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class VciServiceTests
    {
        private static string Announcement(string status) =>
            "\u0002\u000b...(SerialNumber=123456),(DeviceId=7),(PairedTester=),(PairingKey=),(Kl15=1),(Kl30=24),(DeviceName=4f6e65)," +
            $"(DeviceVariant=2),(DeviceStatus={status}),(ConnectionType=infra),(WlanSignalStrength=00:11:22:33:44:55=70,aa:bb:cc:dd:ee:ff=20)," +
            "(WlanMac=00:11:22:33:44:55),(IP=127.0.0.1),(IP6=::1),(PackageDate=2024-03-05),(PackageVersion=1.2.3),(VersionBootImage=b1)," +
            "(VersionAppImage=a1),(UpdateStatusBoot=0),(UpdateStatusApp=0),(CurrentImageBoot=1),(CurrentImageApp=2),(UpdateFrequency=60),(HWVerProduct=H1)\u0000";

        [Fact]
        public void AnAnnouncementBecomesADevice()
        {
            var device = new SlpParser().Parse(Encoding.ASCII.GetBytes(Announcement("idle")));

            Assert.Equal(123456, device.SerialNumber);
            Assert.Equal("One", device.DeviceName);
            Assert.Equal(DeviceStatus.Idle, device.DeviceStatus);
            Assert.Equal(ConnectionType.Infra, device.ConnectionType);
            Assert.Equal(IPAddress.Loopback, device.IP);
            Assert.Equal(70, Assert.Single(device.WlanSignalStrength).Strength);
        }

        [Fact]
        public void AnUnknownStatusIsRefused()
        {
            Assert.Throws<EnumDeserializationException>(() => new SlpParser().Parse(Encoding.ASCII.GetBytes(Announcement("9"))));
        }
    }
}
