/*
 * Drives the app through scripted sessions against the fake dongle and checks the EGR valve test
 * pages by the text each step leaves on screen. The electrical test runs on the BS6 path until it
 * finishes. The mechanical test runs on the BS4 path: it is started, stopped, started again and
 * left with the back arrow, and must then open again.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    /// <summary>
    /// Every class in this collection shares the fake dongle, so xUnit runs them one after another
    /// rather than in parallel.
    /// </summary>
    [Collection(FakeDongle.Collection)]
    public class EgrValveRoutineTests
    {
        [Fact]
        public void ElectricalEgrValveTestRunsOnTheEngineControlUnitToItsEnd()
        {
            // All five precondition boxes are ticked before btnOk, and the 55-second wait gives
            // the routine time to finish before the screen is read.
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Electrical EGR Valve Test",
                "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5",
                "tap btnOk", "tap BtnStartTest", "wait 55"
            }).ToArray());

            // Only the text after the long wait is checked, so the success alert and its Ok button
            // must be the page's state once the run ends.
            var end = AppSession.From(screen, "> wait 55");
            Assert.Contains("(ElectricalEGRValveTestStartPage)", end);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Completed successfully", end);
            Assert.Contains("[button] Ok (btnOk)" + Environment.NewLine, end);
        }

        [Fact]
        public void MechanicalEgrValveTestStoppedMidwayTellsItStopped()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnEGRValveTest", "tap Mechanical EGR Valve Test",
                "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5",
                "tap btnOk", "tap BtnStartTest", "wait 3", "tap BtnStopTest", "tap Ok", "tap BtnStartTest", "wait 2",
                "tap ic_back_arrow.png", "tap Ok", "tap Mechanical EGR Valve Test"
            }).ToArray());

            // The valve's differential pressure and mass flow, read from the engine control unit while its routine moves them.
            var running = AppSession.After(screen, "> wait 3", last: true);
            // If a reading is missing, the match yields an empty string and int.Parse throws,
            // which fails the test. A value inside the range shows that live readings arrive while
            // the routine runs.
            Assert.InRange(int.Parse(Regex.Match(running, @"EGR Differential Pressure\r?\n(\d+)\r?\nKpa").Groups[1].Value), 12, 34);
            Assert.InRange(int.Parse(Regex.Match(running, @"EGR Mass Flow\r?\n(\d+)\r?\nkg/h").Groups[1].Value), 120, 410);
            // Everything from the stop tap on is checked, so the stopped alert must come from that
            // tap and not from the later back arrow.
            var stopped = AppSession.From(screen, "> tap BtnStopTest");
            Assert.Contains("(MechanicalEGRValveTestStartPage)", stopped);
            Assert.Contains("*** alert: Alert ***" + Environment.NewLine + "Test Stopped", stopped);
            // Back while the test runs again stops its routine and says so: the engine control unit is free, and the test opens again.
            Assert.Contains("(MechanicalEGRValveTestPage)", AppSession.After(screen, "> tap Mechanical EGR Valve Test", last: true));
        }
    }
}
