/*
 * Checks that routines whose start the vehicle refuses show their page's message and do not run.
 * The vehicle data text is rewritten before the run so that six routine entries answer their start
 * with a chosen status. One long script then visits each routine in turn across the BS6 Test
 * Routines menu and the urea spray test. The transcript is cut between the taps that open
 * consecutive routines, so each slice holds one routine's refusal.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class TestRoutineTests
    {
        [Fact]
        public void RoutinesStartedWhileTheirConditionsAreNotMetShowTheirPagesMessages()
        {
            // The vehicle with its engine running, its vehicle moving, its engine stopped, its park brake released, its coolant
            // cold, the accelerator pressed and its battery low: each engine control unit routine (and the after-treatment
            // unit's urea dosing) answers its start with that status and does not run.
            var checks = Enumerable.Range(1, 8).Select(i => "tap CheckBox" + i).ToArray();
            var screen = AppSession.RunOnChangedVehicle(data =>
                {
                    // Each tuple pairs a routine id in the vehicle data with the start status it
                    // is to answer.
                    foreach (var (routine, status) in new[] { ("0205", "08"), ("0206", "09"), ("020C", "0F"), ("020A", "0D"), ("020D", "0E"), ("0302", "10") })
                    {
                        // The pattern captures an entry's id and seconds fields and appends a
                        // start field after them. With id 0205 and seconds 3, for example, the two
                        // fields are followed by a start of 08. An entry laid out differently does
                        // not match and keeps its normal answer.
                        data = Regex.Replace(data, "(\"id\": \"" + routine + "\", \"seconds\": \\d+,)", "$1 \"start\": \"" + status + "\",");
                    }

                    return data;
                },
                AppSession.Connect.Concat(new[]
                {
                    "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Compression Test", "wait 8", "tap startRoutineButton"
                }).Concat(checks).Concat(new[]
                {
                    "tap btnOk", "tap BtnStartTest", "tap Ok", "tap btn_exit", "tap ic_back_arrow.png",
                    "tap Maximum Engine Speed Reset", "tap startRoutineButton"
                }).Concat(checks.Take(3)).Concat(new[]
                {
                    "tap btnOk", "tap BtnReset", "tap OK", "wait 2", "tap Ok", "tap Ok", "tap btn_exit",
                    "tap Electrical EGR Valve Test", "tap startRoutineButton"
                }).Concat(checks.Take(5)).Concat(new[]
                {
                    "tap btnOk", "tap BtnStartTest", "wait 2", "tap Ok", "tap Ok", "tap btnOk",
                    "tap DPF Regeneration", "wait 2", "tap startRoutineButton"
                }).Concat(checks.Take(4)).Concat(new[]
                {
                    "tap btnOk", "tap btnStart", "wait 2", "tap Ok", "tap Ok", "tap btn_exit",
                    "tap NOx Conversion Test", "tap Next"
                }).Concat(checks.Take(5)).Concat(new[]
                {
                    "tap btnOk", "tap btnStart", "wait 2", "tap Ok", "tap btn_exit",
                    "tap Compression Jacob Brake Test", "tap btnNext"
                }).Concat(checks.Take(7)).Concat(new[]
                {
                    "tap btnOk", "tap BtnBigDosingTestCB", "wait 2", "tap Ok", "tap Ok", "tap btn_exit", "tap Test Routines",
                    "tap Urea Spray Test", "tap startRoutineButton"
                }).Concat(checks).Concat(new[]
                {
                    "tap btnNext", "tap SCR System Test with Bosch Pump", "tap BtnSmallDosingTest", "wait 2"
                }).ToArray());

            // The slice starts at the Advance Diagnostic tap, so it shows the menu's buttons
            // before any routine opens.
            var hub = AppSession.From(screen, "> tap Advance Diagnostic");
            Assert.Contains("(AdvanceDiagnosticPage)", hub);
            Assert.Contains("[button] Programming", hub);
            Assert.Contains("[button] Calibration", hub);
            Assert.Contains("R1AGX Compression Test on node (1.1.0)", AppSession.From(screen, "> wait 8"));
            // The engine control unit answers the compression test's start with status 10: the routine does not run.
            var start = AppSession.After(screen, "> tap BtnStartTest");
            Assert.Contains("(CompressionTestStartPage)", start);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Stop the engine", start);
            // A reset, an EGR valve test, a regeneration, the NOx conversion test, the compression brake test and urea dosing,
            // each refused with its status, show their page's message for it.
            Assert.Contains("*** alert: Error ***" + Environment.NewLine + "Vehicle moving", AppSession.Between(screen, "> tap BtnReset", "> tap Electrical EGR Valve Test"));
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Start the engine", AppSession.Between(screen, "> tap Electrical EGR Valve Test", "> tap DPF Regeneration"));
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Apply park brake", AppSession.Between(screen, "> tap DPF Regeneration", "> tap NOx Conversion Test"));
            // The NOx test shows its refusal on its result page rather than on a start page.
            var nox = AppSession.Between(screen, "> tap NOx Conversion Test", "> tap Compression Jacob Brake Test");
            Assert.Contains("(NoxConversionTestResultPage)", nox);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Await coolant temp increase", nox);
            Assert.Contains("*** alert: Error ***" + Environment.NewLine + "Release the accelerator pedal", AppSession.Between(screen, "> tap Compression Jacob Brake Test", "> tap Urea Spray Test"));
            // Urea dosing is the script's last routine, so its slice runs to the end of the
            // transcript.
            var dosing = AppSession.From(screen, "> tap BtnSmallDosingTest");
            Assert.Contains("(ResultPage)", dosing);
            Assert.Contains("*** alert: Error ***" + Environment.NewLine + "Battery voltage below threshold", dosing);
        }
    }
}
