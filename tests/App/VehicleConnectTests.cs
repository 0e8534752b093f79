/*
 * Checks connecting to the simulated vehicle through the dongle. It covers the ECU page that
 * identifies the vehicle, the chassis choice that opens when an ECU reports another chassis, and
 * disconnecting and closing the session back to the job cards. Vehicle data comes from the default
 * stubs, from a named file under stubs/Vehicle/Data, or from the default text with one value
 * replaced.
 */
using System.IO;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class VehicleConnectTests
    {
        [Fact]
        public void ConnectingIdentifiesTheVehicleAndOpensItsEcuPage()
        {
            // The appended show captures the page reached once connecting finishes.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[] { "show" }).ToArray());

            var page = AppSession.From(screen, "> show", last: true);
            Assert.Contains("=== <- (ReadDataFromVehiclePage) ===", page);
            Assert.Contains("Connected to Vocom II (127.0.0.1).", page);
            Assert.Contains("MDE12-061234", page);
            // Each ECU lists its part numbers as the central systems know them beside those read from it, and its serial number.
            Assert.Contains("MHW | 22001001 | 22001001", page);
            Assert.Contains("MSW | 23002001 | 23002001", page);
            Assert.Contains("MSW | 23003001 | 23003001", page);
            Assert.Contains("HWSN | 0061234401 | 0061234401", page);
        }

        [Fact]
        public void EcuOfAnotherChassisOpensTheChassisChoiceAndTheChosenChassisConnects()
        {
            var screen = AppSession.RunOnVehicle(VehicleFile("vehicle-moved-ecu.json"),
                AppSession.Connect.Concat(new[] { "show", "pick EMS | MDE12061234", "wait 20", "show" }).ToArray());

            // Up to the pick, the chassis page lists each ECU with the chassis it reports; here
            // the IECU and the ACM report different chassis.
            var choice = AppSession.Between(screen, "> show", "> pick");
            Assert.Contains("(ChassesIdPage)", choice);
            Assert.Contains("- IECU | MDE12062001", choice);
            Assert.Contains("- ACM | MDE12061234", choice);
            // The final show after the wait holds the page reached by connecting the picked
            // chassis.
            var page = AppSession.From(screen, "> wait 20", last: true);
            Assert.Contains("=== <- (ReadDataFromVehiclePage) ===", page);
            Assert.Contains("MDE12-061234", page);
        }

        [Fact]
        public void DisconnectingAndClosingTheSessionReturnsToTheJobCards()
        {
            // The same vehicle whose IECU holds other software than the central systems know.
            var screen = AppSession.RunOnChangedVehicle(data => data.Replace("\"F188\": \"23002001\"", "\"F188\": \"23002099\""),
                AppSession.Connect.Concat(new[] { "show", "tap Disconnect", "wait 3", "tap Close Session", "wait 3", "show" }).ToArray());

            // Only the F188 value is replaced, and it appears beside 23002001 in the MSW row, so
            // that row's second column is fed from that field.
            Assert.Contains("MSW | 23002001 | 23002099", AppSession.Between(screen, "> show", "> tap Disconnect"));
            Assert.Contains("(ConnectDonglePage)", AppSession.Between(screen, "> tap Disconnect", "> tap Close Session"));
            // The job cards come from the backend again, which lists only the sessions not closed.
            var jobCards = AppSession.From(screen, "> show", last: true);
            Assert.Contains("=== JobCard (JobcardPage) ===", jobCards);
            // The closed session's identifier must be absent from the refreshed list.
            Assert.DoesNotContain("gen/2026-12-15/151226061234/000001", jobCards);
        }

        private static string VehicleFile(string name)
        {
            // Builds the path of a vehicle data file under the test root's stubs folder.
            return Path.Combine(AppSession.Root(), "stubs", "Vehicle", "Data", name);
        }
    }
}
