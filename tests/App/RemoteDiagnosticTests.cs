/*
 * Drives the app through scripted taps and waits on the simulated vehicle and checks the screen
 * transcript for remote support cases. Each Remote Diagnostic request yields a new case number.
 * The Remote (online expert) request creates a case once per session and afterwards reports it as
 * already registered.
 */
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    /// <summary>
    /// Classes in the FakeDongle collection are run by xUnit one after another rather than in
    /// parallel.
    /// </summary>
    [Collection(FakeDongle.Collection)]
    public class RemoteDiagnosticTests
    {
        [Fact]
        public void EachRemoteDiagnosticRequestRegistersANewCase()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 2", "tap Remote Diagnostic", "wait 3", "tap Ok", "tap Remote Diagnostic", "wait 3"
            }).ToArray());

            // Two requests in one session give consecutive numbers, RD000001 then RD000002.
            Assert.Contains("Case ID RD000001 has been registered.", screen);
            Assert.Contains("Case ID RD000002 has been registered.", screen);
        }

        [Fact]
        public void AnOnlineExpertRequestCreatesTheSessionsRemoteCaseOnce()
        {
            var screen = AppSession.RunOnVehicle(null, AppSession.Connect.Concat(new[]
            {
                "tap BS6", "wait 2", "tap Remote", "tap Ok", "wait 3", "tap Ok", "tap Remote", "tap Ok", "wait 3"
            }).ToArray());

            Assert.Contains("Your case has been created, Uptime team will call you soon…", screen);
            Assert.Contains("Your case is already registered, Uptime team will call you soon…", screen);
        }
    }
}
