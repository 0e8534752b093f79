/*
 * Covers the urea spray test's two pump families on the simulated vehicle's after-treatment unit.
 * These are Bosch dosing run to its result, Bosch dosing stopped by Stop or by Home, and Albonair
 * priming and dosing. PumpChoice holds the taps that open the BS4 urea spray test and pass its
 * eight check boxes, so each script appends only the pump choice and test taps. The long test also
 * begins with a refused pressure release valve reset, so one session shows that case too.
 */
using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class UreaSprayRoutineTests
    {
        /// <summary>
        /// The first three taps select BS4, wait and open its Advance Diagnostic menu. The long
        /// test drops them with Skip(3) because Home has already returned it to that menu.
        /// </summary>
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
            // The pressure comes from the after-treatment unit; the Albonair test below expects
            // the same 850 kPa.
            Assert.Contains("Current Urea Pressure : 850 kPa", end);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", end);
        }

        [Fact]
        public void AValveResetOfTheMovingVehicleTellsWhyItDidNotRunAndBoschDosingStoppedMidwayTellsItStoppedAndAlbonairPrimingRunsToItsResultAndItsDosingStoppedMidwayTellsItStopped()
        {
            // The same vehicle whose after-treatment unit doses for 30 s (urea dosing, 0302), so a Bosch dosing can be stopped,
            // and whose engine unit answers the pressure release valve reset (0207) with "vehicle moving".
            var screen = AppSession.RunOnChangedVehicle(data => data.Replace("\"id\": \"0302\", \"seconds\": 10,", "\"id\": \"0302\", \"seconds\": 30,")
                    .Replace("\"id\": \"0207\", \"seconds\": 2,", "\"id\": \"0207\", \"start\": \"08\", \"seconds\": 2,"),
                AppSession.Connect.Concat(new[]
                {
                    "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Pressure Release Valve Reset", "tap startRoutineButton",
                    "tap Start", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk", "tap BtnReset", "tap OK", "wait 3", "tap OK",
                    "tap btnOk", "tap Back", "back", "back"
                }).Concat(PumpChoice).Concat(new[]
                {
                    "tap SCR System Test with Bosch Pump", "tap BtnSmallDosingTest", "tap Home", "tap Ok"
                }).Concat(PumpChoice.Skip(3)).Concat(new[]
                {
                    "tap SCR System Test with Bosch Pump", "tap BtnSmallDosingTest", "tap Stop", "wait 1", "tap Ok", "back", "back",
                    "tap SCR System Test with Albonair Pump System", "tap BtnSCRSystenTestWithPriming", "tap Ok", "tap btnOk",
                    "tap BtnSmallDosingTest", "tap Stop", "wait 2"
                }).ToArray());

            // The valve reset of the moving vehicle tells why it did not run, and not that it reset.
            var valve = AppSession.Between(screen, "> tap BtnReset", "> tap Back");
            Assert.Contains("*** alert: Error ***" + Environment.NewLine + "Vehicle moving", valve);
            Assert.DoesNotContain("Reset Successfully", valve);

            // Home during a Bosch dosing stops it too, and the engine unit's "stopped" is told.
            var home = AppSession.After(screen, "> tap Home");
            // Home leaves the running dosing for the Advance Diagnostic page, and the stop alert
            // is shown there.
            Assert.Contains("(AdvanceDiagnosticPage)", home);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Stopped.", home);

            // The Bosch dosing stopped midway: the engine unit answers "stopped", and the page tells so.
            Assert.Contains("Test in progress....", AppSession.After(screen, "> tap BtnSmallDosingTest"));
            // The only "wait 1" follows the second Bosch dosing's Stop, so this slice is that
            // stopped dosing's result page.
            var boschStopped = AppSession.After(screen, "> wait 1");
            Assert.Contains("(ResultPage)", boschStopped);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Stopped.", boschStopped);
            // A dosing stopped midway must not also claim completion.
            Assert.DoesNotContain("Test Completed successfully.", boschStopped);

            // After priming come an Ok and a btnOk, then the Albonair dosing. The slice from the
            // priming tap shows the priming result with the pressure on a line of its own.
            var priming = AppSession.After(screen, "> tap BtnSCRSystenTestWithPriming");
            Assert.Contains("(AlbonairResultPage)", priming);
            Assert.Contains(Environment.NewLine + "850 kPa" + Environment.NewLine, priming);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", priming);

            // Passes true as the third argument, as the last: true calls elsewhere do, to reach
            // the script's final BtnSmallDosingTest, the Albonair dosing.
            var dosing = AppSession.After(screen, "> tap BtnSmallDosingTest", true);
            Assert.Contains("Current Urea Pressure : 850 kPa", dosing);
            Assert.Contains("Test in progress....", dosing);

            // The Albonair Stop is the script's last Stop tap, hence true here as well.
            var stopped = AppSession.From(screen, "> tap Stop", true);
            Assert.Contains("(AlbonairResultPage)", stopped);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Stopped.", stopped);
        }

        /// <summary>
        /// Prefixes the connect taps and PumpChoice and passes null for the vehicle file, as the
        /// other unchanged-vehicle runs do, so a test lists only its pump and dosing taps.
        /// </summary>
        private static string Run(params string[] commands)
        {
            return AppSession.RunOnVehicle(null, AppSession.Connect.Concat(PumpChoice).Concat(commands).ToArray());
        }
    }
}
