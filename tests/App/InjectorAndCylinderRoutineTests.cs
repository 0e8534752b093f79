using System;
using System.Linq;
using System.Text.RegularExpressions;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class InjectorAndCylinderRoutineTests
    {
        [Fact]
        public void InjectorCutOutAndCylinderBalancingRunWithTheirInputToTheirResult()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnInjectorShutOff", "tap startRoutineButton",
                "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "show", "tap CheckBox4", "tap btnOk", "tap btnInjector2Start", "wait 11", "tap Ok", "tap Ok",
                "tap btnInjector2Stop", "tap btnOk", "back", "back", "back",
                "tap BS6", "wait 3", "tap Advance Diagnostic", "tap Test Routines", "tap Cylinder Balancing Test", "tap btnNext",
                "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "tap CheckBox4", "tap CheckBox5", "tap btnOk", "tap BtnTestDrive", "wait 12",
                "tap Retest", "wait 6"
            }).ToArray());

            // Three of the four preconditions checked: the page does not go on.
            Assert.Contains("R1AGJ Injector Shut-Off on node (1.1.0)", screen);
            var precondition = AppSession.After(screen, "> show");
            Assert.Contains("(InjectorCutOutPreConditionPage)", precondition);
            Assert.Contains("[button] Ok (btnOk) (disabled)", precondition);

            // The control unit runs the cut-out only for the injector it is given; then the page asks and reports:
            // its result (00) sets no injector's bit, so nothing is run again.
            Assert.Contains("(InjectoreCutOutTestStartPage)", AppSession.After(screen, "> tap btnInjector2Start"));
            Assert.Contains("*** alert ***" + Environment.NewLine + "Message_RecordedEngine", AppSession.After(screen, "> wait 11"));
            Assert.Contains("*** alert ***" + Environment.NewLine + "No_faults_detected", AppSession.After(screen, "> tap Ok"));
            Assert.DoesNotContain("Message_RecordedEngine", AppSession.After(screen, "> tap Ok", true));

            // Balancing runs with its option while the engine speed moves from the vehicle's 550 towards 650, to its end;
            // the engine unit's balance values of the six cylinders (P1H8L) stand in the bars.
            var running = AppSession.After(screen, "> tap BtnTestDrive");
            Assert.Contains("(CylinderBalancingResult)", running);
            Assert.Contains("95 %" + Environment.NewLine + "98 %" + Environment.NewLine + "80 %" + Environment.NewLine + "100 %" + Environment.NewLine + "90 %" + Environment.NewLine + "94 %", running);
            var speed = int.Parse(Regex.Match(running, @"Engine RPM - (\d+)").Groups[1].Value);
            Assert.InRange(speed, 551, 649);
            var end = AppSession.From(screen, "> tap BtnTestDrive");
            Assert.Contains("Engine RPM - ", AppSession.After(end, "> wait 12"));
            Assert.DoesNotContain("Routine execution stopped", end);

            // Retest runs the engine unit's retest routine (R1AGH) to its end, the values staying.
            var retest = AppSession.From(screen, "> tap Retest");
            Assert.DoesNotContain("Routine execution error", retest);
            Assert.Contains("95 %", AppSession.After(retest, "> wait 6"));
        }
    }
}
