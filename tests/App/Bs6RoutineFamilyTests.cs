using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class Bs6RoutineFamilyTests
    {
        private static readonly string[] TestRoutines = { "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines" };

        [Fact]
        public void FuelConsumptionShowsTheLifeOfVehicleAndServiceTripValuesOfTheEngine()
        {
            var screen = Run("tap Fuel Consumption Data", "tap btnNext", "tap BtnLifeOfVehicle", "back", "tap BtnServiceTrip", "tap Reset", "tap Ok", "tap Ok");

            var lifeOfVehicle = AppSession.From(screen, "> tap BtnLifeOfVehicle");
            Assert.Contains("6. Total | 563.00 | H", lifeOfVehicle);
            Assert.Contains("4. Total | 33010.00 | Km", lifeOfVehicle);
            var serviceTrip = AppSession.From(screen, "> tap BtnServiceTrip");
            Assert.Contains("(ServiceTripPage)", serviceTrip);
            Assert.Contains("6. Total | 1102.00 | L", serviceTrip);
            // The reset runs the engine unit's service-trip routine to its result; Ok on it closes the page.
            Assert.Contains("Reset Completed successfully.", AppSession.After(screen, "> tap Ok"));
            Assert.Contains("(FuelConsumptionButtonsPage)", AppSession.After(screen, "> tap Ok", last: true));
        }

        [Fact]
        public void FuelConsumptionObdiiShowsTheServiceTripTimesOfItsOwnParameters()
        {
            var screen = Run("tap Fuel Consumption Data OBDII Test", "tap btnNext", "tap BtnServiceTrip");

            var serviceTrip = AppSession.From(screen, "> tap BtnServiceTrip");
            Assert.Contains("(ServiceTrip_OBDII_Page)", serviceTrip);
            Assert.Contains("1. Moving / Drive | 44.00 | H", serviceTrip);
            Assert.Contains("5. PTO | 3.00 | H", serviceTrip);
        }

        [Fact]
        public void EngineProtectionDataShowsTemperaturesInCelsiusAndOilPressures()
        {
            var screen = Run("tap Engine Protection Data", "wait 5", "show");

            var page = AppSession.From(screen, "> show");
            Assert.Contains("Coolant temperature engine protection last time | 103.85 | Deg .C", page);
            Assert.Contains("Minimum Oil Pressure | 95.00 | kPa", page);
            Assert.Contains("[button] Ok (btnOk)", page);
        }

        [Fact]
        public void DpfRegenerationRunsToItsResultShowingTheAftertreatmentValues()
        {
            var screen = Run("tap DPF Regeneration", "wait 2", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap btnOk", "tap btnStart", "wait 12", "show");

            var run = AppSession.From(screen, "> tap btnStart");
            Assert.Contains("P1E2C | [1]-Diesel particulate filter bank 1, Delta pressure | 12 | Kpa", run);
            Assert.Contains("Test Completed successfully", run);
        }

        private static string Run(params string[] commands)
        {
            return AppSession.RunOnVehicle(null, AppSession.Connect.Concat(TestRoutines).Concat(commands).ToArray());
        }
    }
}
