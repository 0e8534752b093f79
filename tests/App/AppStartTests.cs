using System;
using BeldaRen.Tests.Helpers;
using Xunit;

namespace BeldaRen.Tests.App
{
    public class AppStartTests
    {
        [Fact]
        public void KnownUserSignsInAndSeesTheJobCards()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "wait 2", "show");

            Assert.Contains("(JobcardPage)", screen);
            Assert.Contains("MDE 1215 BS6", screen);
        }

        [Fact]
        public void UnknownUserGetsTheAppsMessage()
        {
            var screen = AppSession.Run("type txtUserId MECH001", "tap Sign In", "wait 1", "show");

            Assert.Contains("Invalid user i'd", screen);
            Assert.DoesNotContain("(JobcardPage)", screen);
        }

        [Fact]
        public void EmptyUserIdGetsTheAppsMessage()
        {
            var screen = AppSession.Run("tap Sign In", "wait 1", "show");

            Assert.Contains("Invalid user i'd", screen);
            Assert.DoesNotContain("(JobcardPage)", screen);
        }

        [Fact]
        public void MenuListsTheJobCardsOfEachKind()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Vehicle Health Checkup", "tap menu", "tap My Jobcards");

            var menu = After(screen, "> tap menu");
            Assert.Contains("asha.kulkarni (M100007)", menu);
            Assert.Contains("[tap] Upload Log", menu);
            var healthCheckups = After(screen, "> tap Vehicle Health Checkup");
            Assert.Contains("=== Vehicle Health Checkup (JobcardPage) ===", healthCheckups);
            Assert.Contains("gen/2026-12-16/161226062001/000002", healthCheckups);
            var jobCards = After(screen, "> tap My Jobcards");
            Assert.Contains("=== JobCard (JobcardPage) ===", jobCards);
            Assert.Contains("gen/2026-12-15/151226061234/000001", jobCards);
            Assert.DoesNotContain("161226062001", jobCards);
        }

        [Fact]
        public void CreatedJobCardShowsInTheListAndAShortChassisNumberIsRefused()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap ic_add", "pick VDE 3718 BS6", "tap Select Model..", "pick VDE 3718 BS6",
                "type txtRegNo MH12AB1234", "type txtChassisNo MAT448123KZA54321", "type txtEngineNo ENG7788", "type txtVehModel VDE 3718",
                "type txtKMSCoveredNo 120500", "type txtComplaints Engine light on", "type txtChassisNo", "tap Continue", "tap OK",
                "type txtChassisNo MAT448123KZA54321", "tap Continue", "tap Back", "wait 2", "show");

            Assert.Contains("You must enter 17 digit chassis number", After(screen, "> type txtChassisNo"));
            Assert.Contains("(ConnectDonglePage)", After(screen, "> tap Continue"));
            var list = After(screen, "> show");
            Assert.Contains("[list list] 2 item(s)", list);
            Assert.Contains(DateTime.Now.ToString("ddMMyy") + "A54321", list);
        }

        [Fact]
        public void SignOutEndsTheSessionAndShowsTheLogin()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Sign Out", "type txtUserId TX1001", "tap Sign In");

            Assert.Contains("=== (Login) ===", After(screen, "> tap Sign Out"));
            Assert.Contains("[browser]", After(screen, "> tap Sign Out"));
            Assert.Contains("(JobcardPage)", After(screen, "> tap Sign In"));
        }

        [Fact]
        public void UploadLogSendsTheLogFile()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Upload Log");

            Assert.Contains("LOG000001 file uploaded successfully.", After(screen, "> tap Upload Log"));
        }

        [Fact]
        public void UpdateGdDataStoresTheServersData()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Update Gd Data");

            Assert.Contains("Gd data updated successfully", After(screen, "> tap Update Gd Data"));
        }

        [Fact]
        public void ExitClosesTheApp()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Exit", "show");

            Assert.Equal("[app closed]", After(screen, "> tap Exit").Trim());
        }

        /// <summary>
        /// What the screen printed after the last time the command was given.
        /// </summary>
        private static string After(string screen, string command)
        {
            var start = screen.LastIndexOf(command + Environment.NewLine, StringComparison.Ordinal);
            Assert.True(start >= 0, command + " was not run");
            return screen.Substring(start + command.Length);
        }
    }
}
