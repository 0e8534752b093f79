using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class Bs4RoutineFamilyTests
    {
        private static readonly string[] TestRoutines = { "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines" };

        [Fact]
        public void SwitchStatusShowsTheSwitchesOfTheInstrumentClusterAndTheEngineSpeed()
        {
            var screen = Run("tap BtnSwitchStatus", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap btnStart", "wait 5", "show");

            var page = AppSession.From(screen, "> show");
            Assert.Contains("(SwitchStatusRoutineStartPage)", page);
            Assert.Contains("ON\nPressed\nReleased\n650\n650\nReleased\nActive\nActive\nInactive\n", page);
            Assert.Contains("[button] Stop (btnStart)", page);
        }

        [Fact]
        public void DesulphurisationRunsWithItsOptionToItsResult()
        {
            var screen = Run("tap BtnDesulpherization", "wait 3", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap btnOk", "tap btnStart", "wait 12", "show");

            var run = AppSession.From(screen, "> tap btnStart");
            Assert.Contains("(DesulpherizationRoutineStartPage)", run);
            Assert.Contains("Test Completed successfully", run);
        }

        private static string Run(params string[] commands)
        {
            return AppSession.RunOnVehicle(null, AppSession.Connect.Concat(TestRoutines).Concat(commands).ToArray());
        }
    }
}
