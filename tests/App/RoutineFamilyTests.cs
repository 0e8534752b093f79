/*
 * Runs two routines to their end on the simulated vehicle and checks each result page and its
 * completion alert. The first is the Albonair SCR drain test, reached through the BS4 urea spray
 * test. The second is the BS6 compression and Jacob brake test, run with the engine running. Each
 * script ends with a wait, and the result is read from the transcript after it.
 */
using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class RoutineFamilyTests
    {
        /// <summary>
        /// Taps on CheckBox1 to CheckBox8; the urea spray page takes all eight, the brake test only
        /// the first seven.
        /// </summary>
        private static readonly string[] Checks = Enumerable.Range(1, 8).Select(i => "tap CheckBox" + i).ToArray();

        [Fact]
        public void AlbonairDrainTestRunsToItsEnd()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnUreaSprayTest", "tap startRoutineButton"
            }).Concat(Checks).Concat(new[]
            {
                "tap btnNext", "tap SCR System Test with Albonair Pump System", "tap BtnSCRSystemDrainTest", "wait 10"
            }).ToArray());

            // Everything from the wait onward holds the page the drain test ended on.
            var end = AppSession.From(screen, "> wait 10");
            Assert.Contains("(AlbonairResultPage)", end);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", end);
        }

        [Fact]
        public void CompressionAndJacobBrakeTestWithTheEngineRunningCompletes()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Compression Jacob Brake Test", "tap btnNext"
            }).Concat(Checks.Take(7)).Concat(new[] { "tap btnOk", "tap BtnBigDosingTestCB", "wait 12" }).ToArray());

            // Everything from the wait onward holds the brake test's result page.
            var end = AppSession.From(screen, "> wait 12");
            Assert.Contains("(CompressionAndJacobBrakeResultPage)", end);
            // The engine control unit reports the compression brake on.
            Assert.Contains("Compression Break Status : Active", end);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully.", end);
        }
    }
}
