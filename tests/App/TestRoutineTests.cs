using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class TestRoutineTests
    {
        [Fact]
        public void CompressionTestStartedWhileTheEngineMustStopShowsTheConditionNotMet()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Compression Test", "wait 8",
                "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5",
                "tap CheckBox6", "tap CheckBox7", "tap CheckBox8", "tap btnOk", "tap BtnStartTest"
            }).ToArray());

            var hub = AppSession.From(screen, "> tap Advance Diagnostic");
            Assert.Contains("(AdvanceDiagnosticPage)", hub);
            Assert.Contains("[button] Programming", hub);
            Assert.Contains("[button] Calibration", hub);
            Assert.Contains("R1AGX Compression Test on node (1.1.0)", AppSession.From(screen, "> wait 8"));
            // The engine control unit answers the routine's start with status 10: the routine does not run.
            var start = AppSession.From(screen, "> tap BtnStartTest");
            Assert.Contains("(CompressionTestStartPage)", start);
            Assert.Contains("*** alert: Alert ***" + System.Environment.NewLine + "Stop the engine", start);
        }
    }
}
