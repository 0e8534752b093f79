/*
 * Runs reset routines from the BS6 and BS4 Test Routines menus against the simulated vehicle and
 * checks what each page shows: the values read before a reset, the success alert, and the error
 * for a routine the engine unit's software lacks. Each test passes the connect commands plus its
 * own taps to AppSession. It then cuts the returned transcript into slices at command markers such
 * as "> tap btnOk" and asserts on each slice. A changed vehicle is made by rewriting the vehicle
 * data text before the run.
 */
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

            // The valve's last opening (a time stamp) and its count of openings, as the engine control unit holds them.
            var values = AppSession.After(screen, "> tap btnOk");
            Assert.Contains("- P1MDX | Time : 09:15:40" + Environment.NewLine, values);
            Assert.Contains("- P1MDY | 7" + Environment.NewLine, values);
            var reset = AppSession.From(screen, "> tap OK", last: true);
            Assert.Contains("(PressureReleaseVolveStartPage)", reset);
            // An alert's title and its message sit on consecutive transcript lines, so the
            // expected text joins them with Environment.NewLine.
            Assert.Contains("*** alert: Successfull ***" + Environment.NewLine + "Reset Successfully", reset);
        }

        [Fact]
        public void MaximumEngineSpeedResetRunsItsRoutineAndReportsTheResetAndAValveResetTheUnitLacksTellsItsError()
        {
            // The reset taps are the same on both maximum engine speed pages, so they are kept in
            // one array and concatenated twice, once for BS6 and once for BS4.
            var reset = new[] { "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk", "tap BtnReset", "tap OK" };
            // The engine unit's software has no pressure release valve reset (routine 0207).
            var screen = AppSession.RunOnChangedVehicle(data => data.Replace("\"id\": \"0207\",", "\"id\": \"02FF\","), AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Maximum Engine Speed Reset"
            }).Concat(reset).Concat(new[]
            {
                "tap Ok", "tap btnOk",
                "tap Pressure Release Valve Reset", "tap startRoutineButton", "tap Start", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk",
                "tap BtnReset", "tap OK", "tap OK", "show", "tap btnOk", "tap Back", "back", "back", "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines",
                "tap BtnMaximumEngineSpeedReset"
            }).Concat(reset).ToArray());

            // The slice runs from the first reset tap, on the BS6 maximum engine speed page, to
            // the Back that leaves BS6, so it also spans the valve attempt. The assertions on it
            // pick out the speed page's lines.
            var bs6 = AppSession.Between(screen, "> tap BtnReset", "> tap Back");
            Assert.Contains("(EngineSpeedResetStartPage)", bs6);
            // The BS6 engine speed is matched only as digits, while the BS4 page below expects the
            // exact value 3150.
            Assert.Matches(@"- P1I80 \| Engine Speed \| \d+", bs6);
            // The time stamp of the highest engine speed, read from the engine control unit's record.
            Assert.Contains("- P1QCQ | Date : 28-11-2026 | Time : 16:42:05" + Environment.NewLine, bs6);
            Assert.Contains("*** alert: Successfull ***" + Environment.NewLine + "Reset Successfully", bs6);
            // The valve reset that the engine unit refuses tells its error and offers Reset again.
            var valve = AppSession.Between(screen, "> tap Pressure Release Valve Reset", "> show");
            Assert.Contains("*** alert: Routine execution error ***", valve);
            // Checked on the valve slice alone, so the earlier success of the speed reset cannot
            // satisfy it.
            Assert.DoesNotContain("Reset Successfully", valve);
            Assert.Contains("[button] Reset (BtnReset)" + Environment.NewLine, AppSession.After(screen, "> show"));
            // The BS4 page lists the highest engine speed and its time stamp under their own codes.
            var bs4 = AppSession.After(screen, "> tap btnOk", last: true);
            Assert.Contains("- P1RZE | Engine Speed | 3150" + Environment.NewLine, bs4);
            Assert.Contains("- P1RZF | Date : 28-11-2026 | Time : 16:42:05" + Environment.NewLine, bs4);
            Assert.Contains("*** alert: Successfull ***" + Environment.NewLine + "Reset Successfully", AppSession.From(screen, "> tap OK", last: true));
        }

        [Fact]
        public void DpfValueResetRunsItsRoutineAndReportsItCompleted()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap DPF Value Reset",
                "tap startRoutineButton", "tap Ok", "tap BtnReset", "tap OK", "tap Ok", "tap btnOk",
                "tap DPF Reset OBDII Test", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap btnOk", "tap BtnReset", "tap OK"
            }).ToArray());

            // The first BtnReset of the script belongs to the DPF value reset, and the slice ends
            // where the OBDII page is opened.
            var reset = AppSession.Between(screen, "> tap BtnReset", "> tap DPF Reset OBDII Test");
            Assert.Contains("(ResetOfLoggedRoutineStartPage)", reset);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Routine completed successfully", reset);
            // The OBDII reset lists the ash level of the after-treatment unit and the soot level of the engine control unit.
            var obdii = AppSession.From(screen, "> tap OK", last: true);
            Assert.Contains("(DPfValueReset_OBDIIRoutineStartPage)", obdii);
            Assert.Contains("- 2. DPF soot Level | 46 | %" + Environment.NewLine, obdii);
            // The same completion alert as the DPF value reset, here checked on the OBDII page's
            // slice.
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Routine completed successfully", obdii);
        }
    }
}
