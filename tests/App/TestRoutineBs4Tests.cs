using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class TestRoutineBs4Tests
    {
        [Fact]
        public void AdvanceDiagnosticOpensTheInjectorCutOutTestOnceItsPreconditionsAreChecked()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS4", "wait 3", "tap BtnAdvanceDiagnostic", "tap Test Routines", "tap BtnInjectorShutOff", "wait 5",
                "tap startRoutineButton", "tap CheckBox1", "tap CheckBox2", "tap CheckBox3", "show", "tap CheckBox4", "tap btnOk", "wait 2"
            }).ToArray());

            Assert.Contains("=== <- Test Operations (TestRoutinsPage) ===", screen);
            Assert.Contains("R1AGJ Injector Shut-Off on node (1.1.0)", screen);
            // Three of the four preconditions checked: the page does not go on.
            var show = screen.LastIndexOf("> show");
            var precondition = screen.Substring(show, screen.LastIndexOf("> tap CheckBox4") - show);
            Assert.Contains("(InjectorCutOutPreConditionPage)", precondition);
            Assert.Contains("[button] Ok (btnOk) (disabled)", precondition);
            Assert.Contains("=== <- (InjectoreCutOutTestStartPage) ===", screen.Substring(screen.LastIndexOf("> tap btnOk")));
        }
    }
}
