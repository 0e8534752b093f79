using System;
using System.Linq;
using System.Text.RegularExpressions;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class LiveParameterTests
    {
        [Fact]
        public void LiveParametersMoveAndAreKeptAsSnapshotAndRecording()
        {
            // Connected with the network off, the page reads the values over the phone's direct link to the dongle.
            var connect = AppSession.Connect.Take(8).Concat(new[] { "network off" }).Concat(AppSession.Connect.Skip(8));
            var screen = AppSession.RunOnVehicle(null, connect.Concat(new[]
            {
                "tap BS6", "tap Live Parameter", "pick Engine speed", "pick Fuel rail pressure", "tap Continue",
                "tap Snapshot", "tap OK", "tap Record", "wait 3", "tap Record"
            }).ToArray());

            var read = AppSession.After(screen, "> tap Continue");
            var snapshot = AppSession.After(screen, "> tap Snapshot");
            var recording = AppSession.After(screen, "> tap Record", true);
            Assert.Contains("Snapshot Saved Successfully", snapshot);
            Assert.Contains("Recording Saved Successfully", recording);
            foreach (var name in new[] { "Engine speed", "Fuel rail pressure" })
            {
                var values = new[] { read, snapshot, recording }.Select(s => Regex.Match(s, Regex.Escape(name) + @" \| (\d+) \|").Groups[1].Value).ToList();
                Assert.DoesNotContain(string.Empty, values);
                Assert.True(values.Distinct().Count() > 1, name + " did not move: " + string.Join(", ", values));
            }
        }

        [Fact]
        public void OnlineLiveParametersAreReadThroughTheSchedulerAndMoveOnPlayUntilStop()
        {
            // With the network on, the page reads the values through the scheduler's parameter monitoring: once, then on Play until Stop.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Live Parameter", "pick Engine speed", "pick Fuel rail pressure", "tap Continue", "tap Play", "wait 3", "tap Stop", "wait 2"
            }).ToArray());

            foreach (var name in new[] { "Engine speed", "Fuel rail pressure" })
            {
                var values = new[] { AppSession.After(screen, "> tap Continue"), AppSession.After(screen, "> wait 3"), AppSession.After(screen, "> tap Stop"), AppSession.After(screen, "> wait 2", true) }
                    .Select(s => Regex.Match(s, Regex.Escape(name) + @" \| (\d+) \|").Groups[1].Value).ToList();
                Assert.DoesNotContain(string.Empty, values);
                Assert.True(values[0] != values[1], name + " did not move: " + string.Join(", ", values));
                Assert.True(values[2] == values[3], name + " moved after Stop: " + string.Join(", ", values));
            }
        }
    }
}
