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
            Assert.Matches(@"3\. Total \| [\d.]+ \| Km", serviceTrip);
            // The reset runs the engine unit's service-trip routine to its result; Ok on it closes the page.
            Assert.Contains("Reset Completed successfully.", AppSession.After(screen, "> tap Ok"));
            Assert.Contains("(FuelConsumptionButtonsPage)", AppSession.After(screen, "> tap Ok", last: true));
        }

        [Fact]
        public void FuelConsumptionObdiiShowsTheServiceTripTimesOfItsOwnParameters()
        {
            var screen = Run("tap Fuel Consumption Data OBDII Test", "tap btnNext", "tap BtnServiceTrip", "tap Reset", "tap Cancel");

            var serviceTrip = AppSession.From(screen, "> tap BtnServiceTrip");
            Assert.Contains("(ServiceTrip_OBDII_Page)", serviceTrip);
            Assert.Contains("1. Moving / Drive | 44.00 | H", serviceTrip);
            Assert.Contains("5. PTO | 3.00 | H", serviceTrip);
            Assert.Matches(@"3\. Total \| [\d.]+ \| Km", serviceTrip);
            // A reset that is not confirmed leaves Continue as it was.
            Assert.DoesNotContain("Continue (BtnContinue) (disabled)", AppSession.After(screen, "> tap Cancel"));
        }

        [Fact]
        public void EngineProtectionDataShowsTemperaturesInCelsiusAndOilPressures()
        {
            var screen = Run("tap Engine Protection Data", "wait 5", "show");

            var page = AppSession.From(screen, "> show");
            Assert.Contains("Coolant temperature engine protection last time | 103.85 | Deg .C", page);
            Assert.Contains("Minimum Oil Pressure | 95.00 | kPa", page);
            // The members of the three protection records: coolant temperature, oil pressure and oil temperature.
            Assert.Contains("Highest temperature during high coolant temperature error | 107.85 | Deg .C", page);
            Assert.Contains("Highest Oil Pressure Value | 85.00 | kPa", page);
            Assert.Contains("Total time protection exceeded | 96.00 | sec.", page);
            Assert.Contains("Oil tempterature during last protection | 127.85 | Deg .C", page);
            Assert.Contains("Highest temperature during high oil temperature error | 127.85 | Deg .C", page);
            Assert.Contains("Life Time Extreme value | 130.85 | Deg .C", page);
            Assert.Contains("[button] Ok (btnOk)", page);
        }

        [Fact]
        public void DpfRegenerationRunsToItsResultShowingTheAftertreatmentValues()
        {
            var screen = Run("tap DPF Regeneration", "wait 2", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap btnOk", "tap btnStart", "wait 12", "show", "tap Ok", "tap btnStart", "back");

            var run = AppSession.From(screen, "> tap btnStart");
            Assert.Contains("P1E2C | [1]-Diesel particulate filter bank 1, Delta pressure | 12 | Kpa", run);
            Assert.Contains("Test Completed successfully", run);
            // Once the routine has ended, Start runs it again.
            Assert.Contains("[button] Stop (btnStart)", AppSession.After(screen, "> tap btnStart", last: true));
            // The phone's back button while it runs goes back one page, to the preconditions.
            Assert.Contains("(DPFRegenerationPreCondition)", AppSession.After(screen, "> back"));
        }

        private static string Run(params string[] commands)
        {
            return AppSession.RunOnVehicle(null, AppSession.Connect.Concat(TestRoutines).Concat(commands).ToArray());
        }

        [Fact]
        public void CompressionWithTheEngineStoppedFanSpeedObdiiStoppedAndInjectorCutOutRunToTheirResultsShowingTheirRecords()
        {
            // The same vehicle with its engine stopped: the engine control unit runs the compression test; its fan
            // test runs 30 s, so it can be stopped; its injector cut-out finds injectors 3 and 6 faulty (result 24).
            var screen = AppSession.RunOnChangedVehicle(data => data
                .Replace("\"id\": \"0202\", \"seconds\": 8, \"start\": \"0A\",", "\"id\": \"0202\", \"seconds\": 8,")
                .Replace("\"id\": \"0220\", \"seconds\": 10,", "\"id\": \"0220\", \"seconds\": 30,")
                .Replace("\"id\": \"0201\", \"seconds\": 10, \"input\": \"3F\", \"result\": \"00\"", "\"id\": \"0201\", \"seconds\": 10, \"input\": \"3F\", \"result\": \"24\"")
                .Replace("{ \"id\": \"020C\", \"seconds\": 10,", "{ \"id\": \"020C\", \"seconds\": 10, \"input\": \"01\","),
                AppSession.Connect.Concat(TestRoutines).Concat(new[]
                {
                    "tap Compression Test", "wait 8", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4",
                    "tap CheckBox5", "tap CheckBox6", "tap CheckBox7", "tap CheckBox8", "tap btnOk", "tap BtnStartTest", "wait 14", "tap btnOk",
                    "tap DPF Regeneration", "wait 2", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4",
                    "tap btnOk", "tap btnStart", "wait 2", "tap OK", "show", "tap btn_exit",
                    "tap Fan Speed OBDII Test", "wait 3", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4",
                    "tap CheckBox5", "tap CheckBox6", "tap CheckBox7", "tap CheckBox8", "tap btnOk", "tap BtnStartTest", "tap Stop", "tap Ok", "tap OK",
                    "tap btnOk", "tap Injector Shut Off", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4",
                    "tap btnOk", "tap btnInjector5Start", "wait 11", "tap Ok", "wait 11"
                }).ToArray());

            var compression = AppSession.After(screen, "> wait 14");
            Assert.Contains("(CompressionTestStartPage)", compression);
            Assert.Contains("92%" + System.Environment.NewLine + "Cylinder 1", compression);
            Assert.Contains("76%" + System.Environment.NewLine + "Cylinder 5", compression);
            // Its engine control unit takes only the desulphurisation option of its cleaning routine: the regeneration's start is
            // refused, the page says so and can start it again.
            Assert.Contains("*** alert: Routine stop error ***", AppSession.After(screen, "> wait 2", true));
            var refused = AppSession.After(screen, "> show");
            Assert.Contains("[button] Start (btnStart)", refused);
            Assert.DoesNotContain("(working)", refused);
            // The fan test runs with Stop to hand; stopped, it tells so and its result page shows the record it read.
            Assert.Contains("[button] Stop (btnStop)" + System.Environment.NewLine, AppSession.After(screen, "> tap BtnStartTest", true));
            Assert.Contains("*** alert: Failed ***" + System.Environment.NewLine + "Test Stopped", AppSession.After(screen, "> tap Ok"));
            var fanSpeed = AppSession.After(screen, "> tap OK", true);
            Assert.Contains("(FanSpeed_OBDI_TestResultPage)", fanSpeed);
            Assert.Contains("Failed" + System.Environment.NewLine + "Test Stopped", fanSpeed);
            Assert.Contains("12" + System.Environment.NewLine + "20" + System.Environment.NewLine + "Fan Clutch Slip  = Ok", fanSpeed);
            Assert.Contains("3" + System.Environment.NewLine + "5" + System.Environment.NewLine + "Engagement Time = Ok", fanSpeed);

            // The cut-out result sets the bits of injectors 3 and 6: unlike the BS4 page's result 00, the page runs the
            // cut-out of those injectors again and asks once more.
            Assert.Contains("(InjectoreCutOutTestStartPage)", AppSession.After(screen, "> tap btnInjector5Start"));
            Assert.Contains("*** alert ***" + System.Environment.NewLine + "Message_RecordedEngine", AppSession.After(screen, "> wait 11"));
            Assert.Contains("*** alert ***" + System.Environment.NewLine + "Message_RecordedEngine", AppSession.After(screen, "> wait 11", true));
        }
    }
}
