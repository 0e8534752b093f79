using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class CalibrationTests
    {
        [Fact]
        public void CalibrationWritesTwoNewValuesToTheVehicleAfterAskingForAChoiceAndReadsThemBack()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Advance Diagnostic", "tap Calibration", "tap Next", "tap OK",
                "type P1VSL 90", "pick P1VSL", "type P1PRI 60", "pick P1PRI", "tap Next", "tap Update", "tap OK", "back", "tap Calibration"
            }).ToArray());

            Assert.Contains("P1VSL | Vehicle speed limit | [ ] | [80]", After(screen, "> tap Calibration"));
            Assert.Contains("P1PRI | Position report interval | [ ] | [30]", After(screen, "> tap Calibration"));
            Assert.Contains("You have not updated any parameters.", After(screen, "> tap Next"));
            var summary = After(screen, "> tap Update");
            Assert.Contains("P1VSL | Vehicle speed limit | New Value : 90 | Old Value : 80", summary);
            Assert.Contains("P1PRI | Position report interval | New Value : 60 | Old Value : 30", summary);
            Assert.Contains("Parameters successfully updated.", summary);
            Assert.Contains("P1VSL | Vehicle speed limit | [ ] | [90]", After(screen, "> tap Calibration", true));
            Assert.Contains("P1PRI | Position report interval | [ ] | [60]", After(screen, "> tap Calibration", true));
        }

        /// <summary>The screen printed after the given command (its first or last time), up to the next one.</summary>
        private static string After(string screen, string command, bool last = false)
        {
            var start = last ? screen.LastIndexOf(command + Environment.NewLine, StringComparison.Ordinal) : screen.IndexOf(command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "The command " + command + " is not on the screen.");
            var rest = screen.Substring(start + command.Length);
            var end = rest.IndexOf(Environment.NewLine + "> ", StringComparison.Ordinal);
            return end < 0 ? rest : rest.Substring(0, end);
        }
    }
}
