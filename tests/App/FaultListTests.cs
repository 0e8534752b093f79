/*
 * Reads a BS6 vehicle's fault lists through the fake dongle. It checks each unit's codes, states,
 * occurrence data and descriptions, and that the fault report is opened as a PDF file. The second
 * test checks that cleared faults are gone when the list is read again.
 */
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
        public void ReadingFaultsListsEachControlUnitsFaultsWithTheirDescriptionsAndTheirReportIsSavedAsPdf()
        {
            // The ten-second wait lets the fault read finish before "show" prints the engine
            // unit's list; the IECU list is opened after that.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Fault", "wait 10", "show", "tap IECU", "tap Fault Report", "tap OK", "tap OK", "tap OK", "wait 2"
            }).ToArray());

            var ems = AppSession.After(screen, "> show");
            Assert.Contains("P0087-00 | Active", ems);
            // Its first and last failure and its occurrence counter, as the control unit keeps them.
            Assert.Contains("P0087-00 | Active : | LampOff | First Occurence | Last Occurence | Occurence Count | 02-10-2026 | 14-12-2026 | 7 |", ems);
            Assert.Contains("Fuel rail pressure too low", ems);
            Assert.Contains("P0401-00 | Inactive", ems);
            Assert.Contains("Exhaust gas recirculation flow insufficient", ems);
            // The IECU's text must hold its own code and must not hold the engine unit's P0087-00,
            // so each list shows only the unit chosen.
            var iecu = AppSession.After(screen, "> tap IECU");
            Assert.Contains("U0100-00", iecu);
            Assert.Contains("Lost communication with engine control module", iecu);
            Assert.DoesNotContain("P0087-00", iecu);
            // The fault report comes from the GD proxy as a PDF, saved and opened.
            Assert.Matches(@"\[open file\] .+ALLG\.pdf", AppSession.From(screen, "> tap Fault Report"));
        }

        [Fact]
        public void ClearedFaultsAreGoneWhenReadAgain()
        {
            // Waits follow Clear and the dismissal so that the clear and the second read both
            // finish before "show" prints the list.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[] { "tap BS6", "tap Fault", "wait 10", "tap Clear", "wait 6", "tap OK", "wait 10", "show" }).ToArray());

            Assert.Contains("All faults have been cleared.", screen);
            var again = AppSession.After(screen, "> show");
            // The second read must report no DTC and must not show the code that was active before
            // the clear.
            Assert.Contains("No DTC found", again);
            Assert.DoesNotContain("P0087-00", again);
        }
    }
}
