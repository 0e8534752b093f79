/*
 * Runs the NOx conversion test on the BS6 path through to its result page. The same session then
 * goes back and starts the test on the BS4 path, and checks the parameters monitored while it
 * runs.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class NoxConversionRoutineTests
    {
        [Fact]
        public void NoxConversionTestRunsWithItsMonitoredParametersToItsResultPage()
        {
            // After the BS6 result, Back and two more backs return to the vehicle choice so BS4
            // can be opened; the BS4 run is read right after its start tap, with no wait.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap NOx Conversion Test", "tap Next",
                "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap btnStart", "wait 15",
                "tap btnOk", "tap Back", "back", "back", "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnNOxConversionTest",
                "tap Next", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap btnStart"
            }).ToArray());

            // If the marker were missing, IndexOf would return -1 and Substring would throw,
            // failing the test; the first btnOk marker belongs to the BS6 run.
            var start = screen.Substring(screen.IndexOf("> tap btnOk"));
            Assert.Contains("(NOxConversionTestStartPage)", start);
            Assert.Contains("- P1G2X | NOX conversion efficiency (EMS) | %", start);
            // The first btnStart belongs to the BS6 run, so these result lines come from that run
            // after its 15-second wait.
            var result = screen.Substring(screen.IndexOf("> tap btnStart"));
            Assert.Contains("(NoxConversionTestResultPage)", result);
            Assert.Contains("NOx Conversion Test Result", result);
            Assert.Contains("Inlet NOx Zero Response = Not tested", result);
            Assert.Contains("Outlet NOx Rationality Response = Not Relaible", result);
            Assert.Contains("Urea Efficiency Response= Ok", result);
            // While the routine runs, the BS4 page shows the exhaust temperature of the after-treatment unit.
            var bs4 = AppSession.From(screen, "> tap btnStart", last: true);
            Assert.Contains("(NOxConversionTestStartPage)", bs4);
            // The exhaust temperature must lie between 440 and 470; if the line is missing,
            // int.Parse throws on the empty group.
            Assert.InRange(int.Parse(Regex.Match(bs4, @"- P1KNJ \| Exhuast temperature BSIV \| (\d+) \| Deg.C").Groups[1].Value), 440, 470);
            Assert.Matches(@"- P1E1L \| Engine Speed \| \d+ \| RPM", bs4);
        }
    }
}
