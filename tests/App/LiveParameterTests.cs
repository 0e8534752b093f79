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
        public void LiveParametersAndFaultsAreReadOverThePhonesLinkToTheDongle()
        {
            // Connected with the network off, the pages read the values and the faults over the phone's direct link to the dongle,
            // on a phone whose culture writes decimals with a comma.
            var connect = AppSession.Connect.Take(8).Concat(new[] { "network off" }).Concat(AppSession.Connect.Skip(8));
            AppSession.Culture = "de_DE.UTF-8";
            string screen;
            try
            {
                screen = AppSession.RunOnVehicle(null, connect.Concat(new[]
                {
                    "tap BS6", "tap Live Parameter", "pick Engine speed", "pick Fuel rail pressure", "pick Control module voltage", "tap Continue",
                    "tap Snapshot", "tap OK", "tap Record", "wait 3", "tap Record", "tap OK",
                    "tap ic_back_arrow.png", "tap ic_back_arrow.png", "tap Fault", "wait 5", "tap Clear", "wait 8", "tap Refresh", "wait 6", "tap IECU"
                }).ToArray());
            }
            finally
            {
                AppSession.Culture = null;
            }

            var read = AppSession.After(screen, "> tap Continue");
            // The dongle's 27.4 to 27.9 V, given with a dot, shows in the phone's own culture.
            Assert.Matches(@"Control module voltage \| 27,\d\d \| V", read);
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

            // The fault list shows each unit's faults; Clear clears the unit shown, and they stay gone when read again.
            var faults = AppSession.After(screen, "> wait 5", true);
            Assert.Contains("P0087 | Active", faults);
            Assert.Contains("Fuel rail pressure too low", faults);
            Assert.Contains("[list EmsfaultList] 0 item(s)", AppSession.After(screen, "> wait 8"));
            Assert.Contains("[list EmsfaultList] 0 item(s)", AppSession.After(screen, "> wait 6"));
            Assert.Contains("U0100 | Active", AppSession.After(screen, "> tap IECU"));
        }

        [Fact]
        public void OnlineLiveParametersAreReadThroughTheSchedulerMoveOnPlayUntilStopAndAreRecordedOnePerRead()
        {
            // With the network on, the page reads the values through the scheduler's parameter monitoring: once, then on Play until Stop.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Live Parameter", "pick Engine speed", "pick Fuel rail pressure", "tap Continue", "tap Play", "wait 3", "tap Stop", "wait 2",
                "tap Record", "wait 3", "tap Record", "tap OK", "network off", "tap Play", "tap Ok"
            }).ToArray());

            foreach (var name in new[] { "Engine speed", "Fuel rail pressure" })
            {
                var values = new[] { AppSession.After(screen, "> tap Continue"), AppSession.After(screen, "> wait 3"), AppSession.After(screen, "> tap Stop"), AppSession.After(screen, "> wait 2", true) }
                    .Select(s => Regex.Match(s, Regex.Escape(name) + @" \| (\d+) \|").Groups[1].Value).ToList();
                Assert.DoesNotContain(string.Empty, values);
                Assert.True(values[0] != values[1], name + " did not move: " + string.Join(", ", values));
                Assert.True(values[2] == values[3], name + " moved after Stop: " + string.Join(", ", values));
            }

            // A recording takes one sample per read of the monitoring (5 a second), each pass of its loop printed once.
            Assert.Contains("Recording Saved Successfully", AppSession.After(screen, "> tap Record", true));
            var timer = Regex.Match(AppSession.After(screen, "> wait 3", true), @"(\d\d) : (\d\d)");
            var seconds = int.Parse(timer.Groups[1].Value) * 60 + int.Parse(timer.Groups[2].Value);
            var samples = Regex.Matches(AppSession.From(screen, "> tap Record"), "Print While Status : True").Count;
            Assert.InRange(samples, 2, 5 * (seconds + 5));

            // Play with the network gone reads over the phone's link, which has no headers for the units of a list read
            // online: the failed pass is shown once and ends the loop, and the page answers again.
            Assert.Single(Regex.Matches(AppSession.After(screen, "> tap Play", true), "Exception duiring initialize live parameter list"));
            var after = AppSession.After(screen, "> tap Ok", true);
            Assert.DoesNotContain("*** alert", after);
            Assert.Contains("play.png", after);
        }
    }
}
