using System;
using System.Linq;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    [Collection(FakeDongle.Collection)]
    public class ProgrammingTests
    {
        private static readonly string[] Programming = AppSession.Connect.Concat(new[] { "tap BS6", "tap Advance Diagnostic", "tap Programming" }).ToArray();

        /// <summary>Dismisses the key cycling prompt, confirms the finished programming and goes back to the identification.</summary>
        private static readonly string[] Finish = { "tap OK", "wait 20", "tap OK", "back", "back", "back" };

        private static string Run(params string[] commands) => AppSession.RunOnVehicle(null, Programming.Concat(commands).ToArray());

        [Fact]
        public void UpdatedSoftwareIsIdentifiedWithItsNewPartNumber()
        {
            var screen = Run(new[] { "tap Update Software", "pick EMS", "tap updateNodesButton", "tap No", "tap btnProgrammingStart" }.Concat(Finish).ToArray());

            Assert.Contains("Please turn the key off, then on!", After(screen, "> tap btnProgrammingStart"));
            Assert.Contains("Programming completed!", screen);
            Assert.Contains("MSW | 23001002 | 23001002", After(screen, "> back"));
        }

        [Fact]
        public void AnInterruptedDownloadIsRetried()
        {
            var screen = Run("tap Update Software", "pick IECU", "tap updateNodesButton", "tap No", "tap btnProgrammingStart", "tap Retry", "tap OK", "wait 20");

            Assert.Contains("An error occured. Please retry or cancel", After(screen, "> tap btnProgrammingStart"));
            Assert.Contains("Please turn the key off, then on!", After(screen, "> tap Retry"));
            Assert.Contains("Programming completed!", After(screen, "> wait 20"));
        }

        [Fact]
        public void CancelledProgrammingEndsAsFailed()
        {
            var screen = Run("tap Update Software", "pick IECU", "tap updateNodesButton", "tap No", "tap btnProgrammingStart", "tap Cancel");

            var cancelled = After(screen, "> tap Cancel");
            Assert.Contains("Failed Programming", cancelled);
            Assert.Contains("An error occurred when downloading software [23002002] from Fido.", cancelled);
            Assert.DoesNotContain("Programming completed!", screen);
        }

        [Fact]
        public void ReplacedHardwareIsProgrammedWithTheSoftwareForIt()
        {
            var screen = Run(new[] { "tap Replace Hardware", "tap BtnBlankOrDifferentEcu", "pick EMS", "tap Replace", "tap btnProgrammingStart" }.Concat(Finish).ToArray());

            Assert.Contains("Replace node nodes", After(screen, "> tap Replace"));
            Assert.Contains("Programming completed!", screen);
            Assert.Contains("MSW | 23001002 | 23001002", After(screen, "> back"));
        }

        [Fact]
        public void AnAccessoryKitProgramsItsSoftware()
        {
            var screen = Run(new[] { "tap BtnKit", "type KitInput 85004002", "tap Run Kit", "tap btnProgrammingStart" }.Concat(Finish).ToArray());

            Assert.Contains("Program Kit 85004002", After(screen, "> tap Run Kit"));
            Assert.Contains("Programming completed!", screen);
            Assert.Contains("MSW | 23004002 | 23004002", After(screen, "> back"));
        }

        /// <summary>The screen printed after the last time the given command was run, up to the next command.</summary>
        private static string After(string screen, string command)
        {
            var start = screen.LastIndexOf(command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, "The command " + command + " is not on the screen.");
            var rest = screen.Substring(start + command.Length);
            var end = rest.IndexOf(Environment.NewLine + "> ", StringComparison.Ordinal);
            return end < 0 ? rest : rest.Substring(0, end);
        }
    }
}
