/*
 * Runs BS4 test routines on a vehicle whose data is altered for each test. Run hands a text change
 * to AppSession.RunOnChangedVehicle along with the shared Connect script, the TestRoutines path
 * and the test's own steps. The transcript is then checked for refused and completed routines.
 */
using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    /// <summary>
    /// Shares a collection with the other dongle tests, so none of them run in parallel with it.
    /// </summary>
    [Collection(FakeDongle.Collection)]
    public class Bs4RoutineFamilyTests
    {
        /// <summary>
        /// Opens the BS4 page, waits, then goes through advanced diagnostics to the list of
        /// routines.
        /// </summary>
        private static readonly string[] TestRoutines = { "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines" };

        [Fact]
        public void ARefusedDesulphurisationIsShownAndSwitchStatusShowsTheSwitchesOfTheInstrumentClusterAndTheEngineSpeed()
        {
            // The engine control unit of this vehicle takes only the DPF regeneration option of its cleaning routine: the
            // desulphurisation start is refused, and the page says so before the switch status runs.
            var screen = Run(data => data.Replace("{ \"id\": \"020C\", \"seconds\": 10,", "{ \"id\": \"020C\", \"seconds\": 10, \"input\": \"02\","),
                             "tap BtnDesulpherization", "wait 3", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap btnOk", "tap btnStart", "wait 3", "tap OK", "tap btn_exit",
                             "tap BtnSwitchStatus", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap btnStart", "wait 5", "show");

            // The last "> wait 3" follows the desulphurisation start: the refusal alert shows, and
            // Start is offered again.
            var refused = AppSession.After(screen, "> wait 3", last: true);
            Assert.Contains("*** alert: Routine stop error ***", refused);
            Assert.Contains("[button] Start (btnStart)", refused);
            var page = AppSession.From(screen, "> show");
            Assert.Contains("(SwitchStatusRoutineStartPage)", page);
            // The switch-status values, one per line, in the order the page lists them.
            Assert.Contains("ON\nPressed\nReleased\n650\n650\nReleased\nActive\nActive\nInactive\n", page);
            Assert.Contains("[button] Stop (btnStart)", page);
        }

        [Fact]
        public void DesulphurisationRunsWithItsOptionToItsResultAndARefusedMechanicalEgrValveTestIsShown()
        {
            var screen = Run(data => data.Replace("{ \"id\": \"0206\", \"seconds\": 70,", "{ \"id\": \"0206\", \"seconds\": 70, \"input\": \"01\","),
                             "tap BtnDesulpherization", "wait 3", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3",
                             "tap CheckBox4", "tap btnOk", "tap btnStart", "wait 12", "show", "tap Ok", "tap btn_exit",
                             "tap BtnEGRValveTest", "tap Mechanical EGR Valve Test", "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2",
                             "tap CheckBox3", "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap BtnStartTest", "wait 5");

            // The first "> tap btnStart" is the desulphurisation start.
            var run = AppSession.From(screen, "> tap btnStart");
            Assert.Contains("(DesulpherizationRoutineStartPage)", run);
            Assert.Contains("Test Completed successfully", run);
            // This vehicle's engine control unit refuses the EGR valve routine's start: the mechanical test says so.
            Assert.Contains("*** alert: Routine stop error ***", AppSession.After(screen, "> wait 5", last: true));
        }

        /// <summary>
        /// The change is a plain String.Replace on the vehicle's data text, so an entry that does
        /// not match exactly leaves the data as it was; here it adds an "input" value to the
        /// routine entry named in each test.
        /// </summary>
        private static string Run(Func<string, string> change, params string[] commands)
        {
            return AppSession.RunOnChangedVehicle(change, AppSession.Connect.Concat(TestRoutines).Concat(commands).ToArray());
        }
    }
}
