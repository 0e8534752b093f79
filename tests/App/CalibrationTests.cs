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
        public void CalibrationAndWriteParameterWriteNewValuesToTheVehicleAndReadThemBackAndARoutineOfTheRoutineListRunsToItsEnd()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "tap Advance Diagnostic", "tap Calibration", "tap Next", "tap OK",
                "type P1VSL 90", "pick P1VSL", "type P1PRI 60", "pick P1PRI", "tap Next", "tap Update", "tap OK", "back", "tap Calibration",
                "type P1VSL 9O", "pick P1VSL", "tap Next", "tap Update", "tap OK", "back", "back", "tap Write Parameter", "tap ic_add", "type txtId P1ASV", "tap Add", "type P1ASV 500", "pick P1ASV", "tap Next", "tap Update", "tap OK",
                "back", "tap Routine List", "pick R1DVN", "type parameterMonitoringEntry P1RZE", "tap Start routine", "wait 4"
            }).ToArray());

            Assert.Contains("P1VSL | Vehicle speed limit | [ ] | [80]", AppSession.After(screen, "> tap Calibration"));
            Assert.Contains("P1PRI | Position report interval | [ ] | [30]", AppSession.After(screen, "> tap Calibration"));
            Assert.Contains("You have not updated any parameters.", AppSession.After(screen, "> tap Next"));
            var summary = AppSession.After(screen, "> tap Update");
            Assert.Contains("P1VSL | Vehicle speed limit | New Value : 90 | Old Value : 80", summary);
            Assert.Contains("P1PRI | Position report interval | New Value : 60 | Old Value : 30", summary);
            Assert.Contains("Parameters successfully updated.", summary);
            Assert.Contains("P1VSL | Vehicle speed limit | [ ] | [90]", AppSession.After(screen, "> tap Calibration", true));
            Assert.Contains("P1PRI | Position report interval | [ ] | [60]", AppSession.After(screen, "> tap Calibration", true));

            // A value mistyped with a letter is not written: the update fails, naming the parameter, instead of
            // writing the old value and reporting success.
            var mistyped = AppSession.After(AppSession.From(screen, "> type P1VSL 9O"), "> tap Update");
            Assert.Contains("P1VSL | Vehicle speed limit | New Value : 9O | Old Value : 90", mistyped);
            Assert.Contains("P1VSL: The input string '9O' was not in a correct format.", mistyped);
            Assert.DoesNotContain("Parameters successfully updated.", mistyped);

            // Write Parameter: the parameter added by its code is read from the engine unit, written with its
            // new value (reported to the product history on the way) and read back.
            Assert.Contains("P1ASV | NONE | [ ] | Min. : | 0 | [412] | Max. : | 65535", AppSession.After(screen, "> tap Add"));
            var written = AppSession.After(screen, "> tap Update", true);
            Assert.Contains("P1ASV | NONE | New Value : 500 | Old Value : 412", written);
            Assert.Contains("Parameters successfully updated.", written);
            Assert.Contains("P1ASV | NONE | [ ] | Min. : | 0 | [500] | Max. : | 65535", AppSession.After(screen, "> tap OK", true));

            // Routine List: the routines that the online storage defines for the engine unit (1.1.0) and the
            // after-treatment unit (2.1.0); R1DVN runs on the engine unit to its end while the parameter named
            // in the page's entry, P1RZE (the highest engine speed), is monitored as the routine brings it down from
            // its stored 3150 towards 0 (the last samples before the routine ends depend on timing).
            var routines = AppSession.After(screen, "> tap Routine List");
            Assert.Contains("R1DVN | (1.1.0)", routines);
            Assert.Contains("R1AG0 | (2.1.0)", routines);
            var run = AppSession.From(screen, "> tap Start routine");
            Assert.Matches(@"P1RZE - [1-9]\d{0,2}\r?\n", run);
            Assert.Contains("Routine 'R1DVN ' completed.", run);
        }
    }
}
