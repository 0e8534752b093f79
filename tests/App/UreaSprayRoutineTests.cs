using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class UreaSprayRoutineTests
    {
        private static readonly string[] PumpChoice = new[]
        {
            "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnUreaSprayTest", "tap startRoutineButton"
        }.Concat(Enumerable.Range(1, 8).Select(i => "tap CheckBox" + i)).Concat(new[] { "tap btnNext" }).ToArray();

        [Fact]
        public void BoschSprayTestDosesToItsResultWithTheUreaPressureOfTheAfterTreatmentUnit()
        {
            var screen = Run("tap SCR System Test with Bosch Pump", "tap BtnSmallDosingTest", "wait 3");

            var end = AppSession.From(screen, "> wait 3");
            Assert.Contains("(ResultPage)", end);
            Assert.Contains("Current Urea Pressure : 850 kPa", end);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", end);
        }

        [Fact]
        public void AlbonairPrimingRunsToItsResultAndItsDosingStoppedMidwayTellsItStopped()
        {
            var screen = Run("tap SCR System Test with Albonair Pump System", "tap BtnSCRSystenTestWithPriming", "tap Ok", "tap btnOk",
                             "tap BtnSmallDosingTest", "tap Stop", "wait 2");

            var priming = AppSession.After(screen, "> tap BtnSCRSystenTestWithPriming");
            Assert.Contains("(AlbonairResultPage)", priming);
            Assert.Contains(Environment.NewLine + "850 kPa" + Environment.NewLine, priming);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", priming);

            var dosing = AppSession.After(screen, "> tap BtnSmallDosingTest");
            Assert.Contains("Current Urea Pressure : 850 kPa", dosing);
            Assert.Contains("Test in progress....", dosing);

            var stopped = AppSession.From(screen, "> tap Stop");
            Assert.Contains("(AlbonairResultPage)", stopped);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Stopped.", stopped);
        }

        private static string Run(params string[] commands)
        {
            return AppSession.RunOnVehicle(null, AppSession.Connect.Concat(PumpChoice).Concat(commands).ToArray());
        }
    }
}
