/*
 * Tests the VCI library in two ways. SlpParser turns an announcement, built as bytes by
 * Announcement with a chosen status, into a VciDevice. An end-to-end test starts the vehicle
 * process on three free loopback ports next to a backend server. It walks the device through
 * inquiry, renaming and a firmware update, reaching it only over HTTP on the third port. The
 * vehicle's process tree is killed in finally, whichever way the test ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Tests.Helpers;
using BeldaRen.Tests.Scheduler;
using Torronix.Apis.VciService;
using Torronix.Apis.VciService.Exceptions;
using Torronix.Apis.VciService.Model;
using Torronix.Apis.VciService.SlpParser;
using Xunit;

namespace BeldaRen.Tests.Foundation
{
    public class VciServiceTests
    {
        /// <summary>
        /// Assembles one announcement: leading control bytes, comma-separated (Key=Value) fields
        /// and a closing NUL, with only DeviceStatus varying between tests. DeviceName is written
        /// as hex digits, and WlanSignalStrength packs MAC=strength pairs into one field.
        /// </summary>
        private static string Announcement(string status) =>
            "\u0002\u000b...(SerialNumber=123456),(DeviceId=7),(PairedTester=),(PairingKey=),(Kl15=1),(Kl30=24),(DeviceName=4f6e65)," +
            $"(DeviceVariant=2),(DeviceStatus={status}),(ConnectionType=infra),(WlanSignalStrength=00:11:22:33:44:55=70,aa:bb:cc:dd:ee:ff=20)," +
            "(WlanMac=00:11:22:33:44:55),(IP=127.0.0.1),(IP6=::1),(PackageDate=2024-03-05),(PackageVersion=1.2.3),(VersionBootImage=b1)," +
            "(VersionAppImage=a1),(UpdateStatusBoot=0),(UpdateStatusApp=0),(CurrentImageBoot=1),(CurrentImageApp=2),(UpdateFrequency=60),(HWVerProduct=H1)\u0000";

        [Fact]
        public void AnAnnouncementBecomesADevice()
        {
            // The parser takes the raw ASCII bytes, not a string.
            var device = new SlpParser().Parse(Encoding.ASCII.GetBytes(Announcement("idle")));

            Assert.Equal(123456, device.SerialNumber);
            // The hex-coded DeviceName field must come back as readable text.
            Assert.Equal("One", device.DeviceName);
            Assert.Equal(DeviceStatus.Idle, device.DeviceStatus);
            Assert.Equal(ConnectionType.Infra, device.ConnectionType);
            Assert.Equal(IPAddress.Loopback, device.IP);
            // Each WLAN entry's MAC is rendered in uppercase without separators, next to its
            // strength.
            Assert.Equal(new[] { "001122334455=70", "AABBCCDDEEFF=20" }, device.WlanSignalStrength.Select(s => s.Mac + "=" + s.Strength));
            Assert.Equal(PhysicalAddress.Parse("00-11-22-33-44-55"), device.WlanMac);
        }

        /// <summary>The dongle of the vehicle stand-in (its web service and RP1210 on free ports of 127.0.0.1) and the gateway's firmware packages of the server stand-in.</summary>
        [Fact]
        public async Task TheDongleIsReadRenamedAndGetsTheNewerFirmware()
        {
            // Free ports are found by binding listeners to port 0 and reading the numbers the
            // system assigned. The listeners are stopped again so the vehicle process can bind the
            // same numbers for its plain, TLS and HTTP ports.
            var ports = Enumerable.Range(0, 3).Select(i => new TcpListener(IPAddress.Loopback, 0)).ToList();
            ports.ForEach(l => l.Start());
            var numbers = ports.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToList();
            ports.ForEach(l => l.Stop());
            // The backend serves the firmware packages and the token the update service needs. Its
            // using block encloses the vehicle's, so it is disposed only after the vehicle process
            // is gone.
            using (var backend = new ProductProgrammingTests.Backend())
            using (var vehicle = Process.Start(new ProcessStartInfo("dotnet", $"\"{AppSession.VehicleDll}\" --address 127.0.0.1 --port {numbers[0]} --tls-port {numbers[1]} --http-port {numbers[2]}") { RedirectStandardOutput = true }))
            {
                try
                {
                    // Reading stdout asynchronously keeps the redirected pipe drained, so the
                    // child never stalls on a full pipe.
                    vehicle.BeginOutputReadLine();
                    // Every device call goes to the HTTP port, the third number.
                    var dongle = "127.0.0.1:" + numbers[2];
                    var inquirer = new DeviceInquirer(new Torronix.Apis.VciService.HttpClient());
                    VciDevice status = null;
                    // Polls up to 300 times with 100 ms pauses, about 30 seconds in all, while the
                    // starting process makes requests fail with AggregateException. status stays
                    // null until one inquiry succeeds.
                    for (var i = 0; i < 300 && status == null; i++)
                    {
                        try { status = inquirer.Inquire(dongle); } catch (AggregateException) { Thread.Sleep(100); }
                    }

                    // Serial number, name and status come from the vehicle process's own data, not
                    // from this test.
                    Assert.Equal(104321, status.SerialNumber);
                    Assert.Equal("Vocom II", status.DeviceName);
                    Assert.Equal(DeviceStatus.Idle, status.DeviceStatus);

                    // Renaming reports success as true, and the following inquiry proves the
                    // device kept the new name.
                    Assert.True(await new VciConfiguration(new TestLog(), new Torronix.Apis.VciService.HttpClient()).SetConfiguration(dongle, "Workshop bay 3"));
                    Assert.Equal("Workshop bay 3", inquirer.Inquire(dongle).DeviceName);

                    var updates = new VciUpdateService(backend.BaseUrl, new TestLog(), new Torronix.Apis.VciService.HttpClient());
                    // The serial is passed as text here, while the device reports it as a number.
                    // The package version the device reports is what the backend compares against.
                    var info = updates.GetUpdateInfo(backend.Token, "104321", status.DeviceVariant, status.PackageVersion);
                    Assert.True(info.NewerPackageExists);
                    Assert.Equal("2.6.0", info.ServerPackageVersion);
                    // DownloadPackage returns an observable; LastAsync waits for it to complete so
                    // the package is present before installing.
                    await updates.DownloadPackage(backend.Token, "104321", status.DeviceVariant).LastAsync();
                    Assert.True(await updates.InstallPackageTask(dongle));
                    // After installing, the device reports the backend's version, and asking again
                    // with that version finds nothing newer.
                    Assert.Equal("2.6.0", inquirer.Inquire(dongle).PackageVersion);
                    Assert.False(updates.GetUpdateInfo(backend.Token, "104321", status.DeviceVariant, "2.6.0").NewerPackageExists);
                }
                finally
                {
                    // Kill(true) ends the whole process tree, and WaitForExit makes sure its ports
                    // are released before the test returns.
                    vehicle.Kill(true);
                    vehicle.WaitForExit();
                }
            }
        }

        [Fact]
        public void AnUnknownStatusIsRefused()
        {
            // A status outside the known names makes the parser throw rather than return a device.
            Assert.Throws<EnumDeserializationException>(() => new SlpParser().Parse(Encoding.ASCII.GetBytes(Announcement("9"))));
        }
    }
}
