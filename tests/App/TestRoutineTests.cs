using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class TestRoutineTests
    {
        [Fact]
        public void AdvancedDiagnosticsOpenARoutineOnTheNodeReadFromTheVehicle()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Compression Test", "wait 8",
                "tap startRoutineButton", "tap CheckBox1", "show"
            }).ToArray());

            var hub = After(screen, "> tap Advance Diagnostic");
            Assert.Contains("(AdvanceDiagnosticPage)", hub);
            Assert.Contains("[button] Programming", hub);
            Assert.Contains("[button] Calibration", hub);
            Assert.Contains("R1AGX Compression Test on node (1.1.0)", After(screen, "> wait 8"));
            var precondition = After(screen, "> show");
            Assert.Contains("(CompressionPreConditionPage)", precondition);
            Assert.Contains("[button] Next (btnOk) (disabled)", precondition);
        }

        private static string After(string screen, string command)
        {
            return screen.Substring(screen.IndexOf(command));
        }
    }
}
