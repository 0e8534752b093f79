using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class ResetRoutineTests
    {
        [Fact]
        public void PressureReleaseValveResetRunsItsRoutineAndReportsTheReset()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Pressure Release Valve Reset",
                "tap startRoutineButton", "tap Start", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk", "tap BtnReset", "tap OK"
            }).ToArray());

            var reset = AppSession.From(screen, "> tap OK", last: true);
            Assert.Contains("(PressureReleaseVolveStartPage)", reset);
            Assert.Contains("*** alert: Successfull ***" + Environment.NewLine + "Reset Successfully", reset);
        }

        [Fact]
        public void MaximumEngineSpeedResetRunsItsRoutineAndReportsTheReset()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Maximum Engine Speed Reset",
                "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk", "tap BtnReset", "tap OK"
            }).ToArray());

            var reset = AppSession.From(screen, "> tap OK", last: true);
            Assert.Contains("(EngineSpeedResetStartPage)", reset);
            Assert.Matches(@"- P1I80 \| Engine Speed \| \d+", reset);
            Assert.Contains("*** alert: Successfull ***" + Environment.NewLine + "Reset Successfully", reset);
        }

        [Fact]
        public void DpfValueResetRunsItsRoutineAndReportsItCompleted()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap DPF Value Reset",
                "tap startRoutineButton", "tap Ok", "tap BtnReset", "tap OK"
            }).ToArray());

            var reset = AppSession.From(screen, "> tap OK", last: true);
            Assert.Contains("(ResetOfLoggedRoutineStartPage)", reset);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Routine completed successfully", reset);
        }
    }
}
