/*
 * Checks the programming pages of a BS6 vehicle: a software update, a download that breaks off and
 * is retried, a cancelled download, a control unit moved from another chassis being replaced, and
 * accessory kits of software and of parameters. Most tests add their own steps after the shared
 * Programming prefix through Run. Finish brings the session back to the identification list, where
 * the software part numbers are read. The first test also checks the flash record in the server
 * log.
 */
using System;
using System.IO;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class ProgrammingTests
    {
        /// <summary>
        /// These are the connection steps plus the path to the programming page; every test except
        /// the moved-unit one starts from here through Run.
        /// </summary>
        private static readonly string[] Programming = AppSession.Connect.Concat(new[] { "tap BS6", "tap Advance Diagnostic", "tap Programming" }).ToArray();

        /// <summary>Dismisses the key cycling prompt, confirms the finished programming and goes back to the identification.</summary>
        private static readonly string[] Finish = { "tap OK", "wait 20", "tap OK", "back", "back", "back" };

        /// <summary>
        /// Passes null as the vehicle file, whereas the moved-unit test passes its own file.
        /// </summary>
        private static string Run(params string[] commands) => AppSession.RunOnVehicle(null, Programming.Concat(commands).ToArray());

        [Fact]
        public void UpdatedSoftwareIsIdentifiedWithItsNewPartNumber()
        {
            // Finish is appended, so its last back ends on the identification list that is checked
            // below.
            var screen = Run(new[] { "tap Update Software", "pick EMS", "tap updateNodesButton", "tap No", "tap btnProgrammingStart" }.Concat(Finish).ToArray());

            // last: true takes the text after the only btnProgrammingStart; the key prompt must
            // appear there before completion.
            Assert.Contains("Please turn the key off, then on!", AppSession.After(screen, "> tap btnProgrammingStart", last: true));
            Assert.Contains("Programming completed!", screen);
            // The final back shows the MSW row with 23001002 in both columns, the same number the
            // flash record gives as the software after flashing.
            Assert.Contains("MSW | 23001002 | 23001002", AppSession.After(screen, "> back", last: true));
            // The flash record names the unit, its software before and after, and the job card's vehicle.
            Assert.Matches("\"status\":\"pass\",\"before_flash_sw_part_no\":\"23001001\",\"after_flash_sw_part_no\":\"23001002\",\"chassis_id\":\"[^\"]+\",\"ecu\":\"EMS\","
                + "\"vehicle_model\":\"MDE 1215 BS6\",\"sub_model\":\"MDE 1215 BS6 Cargo\",\"model_year\":\"2021\"", AppSession.ServerLog);
        }

        [Fact]
        public void AnInterruptedDownloadIsRetried()
        {
            // No Finish here: the script ends with the 20-second wait after Retry, which is enough
            // to reach completion.
            var screen = Run("tap Update Software", "pick IECU", "tap updateNodesButton", "tap No", "tap btnProgrammingStart", "tap Retry", "tap OK", "wait 20");

            // Each message is checked after its own step, so the order is fixed: the error after
            // the start, the key prompt after Retry, and completion after the wait.
            Assert.Contains("An error occured. Please retry or cancel", AppSession.After(screen, "> tap btnProgrammingStart", last: true));
            Assert.Contains("Please turn the key off, then on!", AppSession.After(screen, "> tap Retry", last: true));
            Assert.Contains("Programming completed!", AppSession.After(screen, "> wait 20", last: true));
        }

        [Fact]
        public void CancelledProgrammingEndsAsFailed()
        {
            var screen = Run("tap Update Software", "pick IECU", "tap updateNodesButton", "tap No", "tap btnProgrammingStart", "tap Cancel");

            // Cancel must end in failure and name the software number, and no completion message
            // may appear anywhere in the session.
            var cancelled = AppSession.After(screen, "> tap Cancel", last: true);
            Assert.Contains("Failed Programming", cancelled);
            Assert.Contains("An error occurred when downloading software [23002002] from Fido.", cancelled);
            Assert.DoesNotContain("Programming completed!", screen);
        }

        /// <summary>
        /// The IECU moved from MDE12-062001 (vehicle-moved-ecu.json) is replaced as a unit of another chassis: programmed with the
        /// software for its hardware (its first download breaks off and is retried), it then holds the vehicle's chassis id, so the
        /// programming page offers the software update again.
        /// </summary>
        [Fact]
        public void AMovedControlUnitIsReplacedAndThenHoldsTheVehiclesChassis()
        {
            // The vehicle file is resolved under the stubs folder of AppSession.Root().
            var vehicle = Path.Combine(AppSession.Root(), "stubs", "Vehicle", "Data", "vehicle-moved-ecu.json");
            var screen = AppSession.RunOnVehicle(vehicle, AppSession.Connect.Concat(new[] { "pick EMS | MDE12061234", "wait 20", "tap BS6", "tap Advance Diagnostic", "tap Programming",
                "tap Replace Hardware", "tap BtnBlankOrDifferentEcu", "pick IECU", "tap Replace", "tap btnProgrammingStart", "tap Retry" }).Concat(Finish).ToArray());

            // Before the replacement, the unit's chassis does not match, and the update button
            // shows as disabled.
            Assert.Contains("[button] Update Software (BtnUpdateSoftWare) (disabled)", AppSession.After(screen, "> tap Programming"));
            Assert.Contains("Replace node nodes", AppSession.After(screen, "> tap Replace", last: true));
            Assert.Contains("Programming completed!", screen);
            // After Finish's OK taps, the programming page offers the update again, enabled.
            var programming = AppSession.After(screen, "> tap OK", last: true);
            Assert.Contains("[button] Update Software (BtnUpdateSoftWare)", programming);
            Assert.DoesNotContain("[button] Update Software (BtnUpdateSoftWare) (disabled)", programming);
            Assert.Contains("MSW | 23002002 | 23002002", AppSession.After(screen, "> back", last: true));
        }

        /// <summary>A kit of software, then a kit of parameters (P1VSL 85, P1PRI 60), which the telematics unit's calibration then reads.</summary>
        [Fact]
        public void AnAccessoryKitProgramsItsSoftwareOrItsParameters()
        {
            // Two kits run in one session: software kit 85004002 followed by Finish, then
            // parameter kit 85004003, whose end leads on to Calibration.
            var screen = Run(new[] { "tap BtnKit", "type KitInput 85004002", "tap Run Kit", "tap btnProgrammingStart" }.Concat(Finish)
                .Concat(new[] { "tap BS6", "tap Advance Diagnostic", "tap Programming", "tap BtnKit", "type KitInput 85004003", "tap Run Kit", "tap btnProgrammingStart", "tap OK", "back", "tap Calibration" }).ToArray());

            Assert.Contains("Program Kit 85004002", AppSession.After(screen, "> tap Run Kit"));
            // Between limits the search to the first kit's part of the transcript, so 23004002
            // must come from the software kit and not from the later parameter kit.
            Assert.Contains("MSW | 23004002 | 23004002", AppSession.Between(screen, "> tap Run Kit", "> type KitInput 85004003"));
            Assert.Contains("Programming completed!", AppSession.After(screen, "> tap btnProgrammingStart", last: true));
            // 85 and 60 are the values set by the parameter kit, read back on the calibration
            // page.
            Assert.Contains("P1VSL | Vehicle speed limit | [ ] | [85]", AppSession.After(screen, "> tap Calibration"));
            Assert.Contains("P1PRI | Position report interval | [ ] | [60]", AppSession.After(screen, "> tap Calibration"));
        }
    }
}
