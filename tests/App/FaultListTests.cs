using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class FaultListTests
    {
        [Fact]
        public void ReadingFaultsListsEachControlUnitsFaultsWithTheirDescriptions()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[] { "tap BS6", "tap Fault", "wait 10", "show", "tap IECU" }).ToArray());

            var ems = After(screen, "> show");
            Assert.Contains("P0087-00 | Active", ems);
            Assert.Contains("Fuel rail pressure too low", ems);
            Assert.Contains("P0401-00 | Inactive", ems);
            Assert.Contains("Exhaust gas recirculation flow insufficient", ems);
            var iecu = After(screen, "> tap IECU");
            Assert.Contains("U0100-00", iecu);
            Assert.Contains("Lost communication with engine control module", iecu);
            Assert.DoesNotContain("P0087-00", iecu);
        }

        [Fact]
        public void ClearedFaultsAreGoneWhenReadAgain()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[] { "tap BS6", "tap Fault", "wait 10", "tap Clear", "wait 6", "tap OK", "wait 10", "show" }).ToArray());

            Assert.Contains("All faults have been cleared.", screen);
            var again = After(screen, "> show");
            Assert.Contains("No DTC found", again);
            Assert.DoesNotContain("P0087-00", again);
        }

        /// <summary>The screen printed after the given command, up to the next one.</summary>
        private static string After(string screen, string command)
        {
            var start = screen.IndexOf(command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "The command " + command + " is not on the screen.");
            var rest = screen.Substring(start + command.Length);
            var end = rest.IndexOf(Environment.NewLine + "> ", StringComparison.Ordinal);
            return end < 0 ? rest : rest.Substring(0, end);
        }
    }
}
