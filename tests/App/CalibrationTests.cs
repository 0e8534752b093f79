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
        public void CalibrationReadsTheParametersFromTheVehicleAndReportsTwoNewValuesAfterAskingForAChoice()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Advance Diagnostic", "tap Calibration", "tap Next", "tap OK",
                "type P1QCQ 3000", "pick P1QCQ", "type P1I80 2900", "pick P1I80", "tap Next", "tap Update"
            }).ToArray());

            Assert.Matches(@"P1QCQ \| Fuel rail pressure \| \[ \] \| \[\d+\]", After(screen, "> tap Calibration"));
            Assert.Matches(@"P1I80 \| Engine speed \| \[ \] \| \[\d+\]", After(screen, "> tap Calibration"));
            Assert.Contains("You have not updated any parameters.", After(screen, "> tap Next"));
            var summary = After(screen, "> tap Update");
            Assert.Matches(@"P1QCQ \| Fuel rail pressure \| New Value : 3000 \| Old Value : \d+", summary);
            Assert.Matches(@"P1I80 \| Engine speed \| New Value : 2900 \| Old Value : \d+", summary);
            Assert.Contains("Parameters successfully updated.", summary);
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
