/*
 * Drives the app through scripted sessions of taps, typed text, list picks, waits and network
 * switches. Each test then checks the returned screen transcript for sign-in, the side menu,
 * job-card creation, sign-out, log upload, data update or exit. The transcript is sliced at the
 * echoed command lines, such as "> tap menu", with AppSession.From and AppSession.After. Passing
 * last: true takes the final occurrence of a command that was given more than once.
 */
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
            // The wait gives the sign-in time to reach the job-card page before show prints it.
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
            // Nothing is typed, so the user id field stays empty when Sign In is tapped.
            var screen = AppSession.Run("tap Sign In", "wait 1", "show");

            Assert.Contains("Invalid user i'd", screen);
            Assert.DoesNotContain("(JobcardPage)", screen);
        }

        [Fact]
        public void MenuListsTheJobCardsOfEachKind()
        {
            // The menu is opened twice, so last: true on "> tap menu" takes the second opening,
            // made after the health-checkup list.
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Vehicle Health Checkup", "tap menu", "tap My Jobcards");

            var menu = AppSession.From(screen, "> tap menu", last: true);
            Assert.Contains("asha.kulkarni (M100007)", menu);
            Assert.Contains("[tap] Upload Log", menu);
            var healthCheckups = AppSession.From(screen, "> tap Vehicle Health Checkup", last: true);
            Assert.Contains("=== Vehicle Health Checkup (JobcardPage) ===", healthCheckups);
            Assert.Contains("gen/2026-12-16/161226062001/000002", healthCheckups);
            var jobCards = AppSession.From(screen, "> tap My Jobcards", last: true);
            Assert.Contains("=== JobCard (JobcardPage) ===", jobCards);
            Assert.Contains("gen/2026-12-15/151226061234/000001", jobCards);
            // The health-checkup card's number is absent from the plain job-card list, so each
            // menu entry lists only its own kind of card.
            Assert.DoesNotContain("161226062001", jobCards);
        }

        [Fact]
        public void CreatedJobCardShowsInTheListAndAShortChassisNumberIsRefused()
        {
            // The 17-character chassis number is overwritten by its first nine characters before
            // the first Continue, which brings up the refusal and its OK. Complaints is then
            // cleared and Continue tapped while disabled. Both values are restored before the last
            // Continue.
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap ic_add", "pick VDE 3718 BS6", "tap Select Model..", "wait 2", "pick VDE 3718 BS6",
                "type txtModelNumber DMS2612001", "tap Check", "wait 2", "type txtModelNumber EOS2612007", "tap Check", "wait 2",
                "type txtRegNo MH12AB1234", "type txtChassisNo MAT448123KZA54321", "type txtEngineNo ENG7788", "type txtVehModel VDE 3718",
                "type txtKMSCoveredNo 120500", "type txtComplaints Engine light on", "type txtChassisNo MAT448123", "tap Continue", "tap OK",
                "type txtComplaints", "tap Continue", "type txtComplaints Engine light on",
                "type txtChassisNo MAT448123KZA54321", "tap Continue", "tap Back", "wait 2", "show");

            // A ticket found only on the second server names no engine number: the first server's engine number is not kept.
            var second = AppSession.After(AppSession.From(screen, "> type txtModelNumber EOS2612007"), "> wait 2");
            Assert.Contains("txtChassisNo (Chassis No.): MC2CCKRC0MJ071122", second);
            Assert.DoesNotContain("E474CDLJ012345", second);
            // Without last, From takes the first time the short chassis number was typed.
            Assert.Contains("You must enter 17 digit chassis number", AppSession.From(screen, "> type txtChassisNo MAT448123"));
            // A cleared field disables Continue again.
            Assert.Contains("is disabled", AppSession.After(AppSession.From(screen, "> type txtComplaints"), "> tap Continue"));
            // The last Continue, with every field filled and a 17-character chassis number, moves
            // on to the dongle page.
            Assert.Contains("(ConnectDonglePage)", AppSession.From(screen, "> tap Continue", last: true));
            var list = AppSession.From(screen, "> show", last: true);
            // After Back, the list holds two cards, the new one among them.
            Assert.Contains("[list list] 2 item(s)", list);
            // The new card's number is today's date as day, month and two-digit year, followed by
            // the last six characters of the chassis number: A54321 of MAT448123KZA54321.
            Assert.Contains(DateTime.Now.ToString("ddMMyy") + "A54321", list);
        }

        [Fact]
        public void SignOutEndsTheSessionAndShowsTheLoginAndOfflineKeepsTheSignIn()
        {
            // Sign Out is tapped twice, the second time with the network off; the network is back
            // on before the last sign-in.
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Sign Out", "type txtUserId TX1002", "tap Sign In", "tap menu",
                "network off", "tap Sign Out", "network on", "type txtUserId TX1002", "tap Sign In");

            // The first "> tap Sign Out" is the online one.
            Assert.Contains("=== (Login) ===", AppSession.After(screen, "> tap Sign Out"));
            // Signed out, the next person signs in again in the browser, as themselves.
            var signedIn = AppSession.After(AppSession.From(screen, "> type txtUserId TX1002"), "> tap Sign In");
            Assert.Contains("[browser]", signedIn);
            Assert.Contains("(JobcardPage)", signedIn);
            // After the second user signs in, the last menu opening shows that user's name and id,
            // not the first user's.
            Assert.Contains("ravi.menon (M100008)", AppSession.After(screen, "> tap menu", last: true));
            // Offline, Sign Out shows the login but does not end the sign-in, so the next login needs no browser.
            Assert.Contains("=== (Login) ===", AppSession.After(screen, "> tap Sign Out", last: true));
            var again = AppSession.After(screen, "> tap Sign In", last: true);
            Assert.Contains("(JobcardPage)", again);
            Assert.DoesNotContain("[browser]", again);
        }

        [Fact]
        public void UploadLogSendsTheLogFile()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Upload Log");

            Assert.Contains("LOG000001 file uploaded successfully.", AppSession.From(screen, "> tap Upload Log", last: true));
        }

        [Fact]
        public void UpdateGdDataStoresTheServersData()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Update Gd Data");

            Assert.Contains("Gd data updated successfully", AppSession.From(screen, "> tap Update Gd Data", last: true));
        }

        [Fact]
        public void ExitClosesTheApp()
        {
            var screen = AppSession.Run("type txtUserId TX1001", "tap Sign In", "tap menu", "tap Exit", "show");

            // Equal rather than Contains: after Exit, the trailing show adds nothing but the
            // closed marker.
            Assert.Equal("[app closed]", AppSession.From(screen, "> tap Exit", last: true).Trim());
        }
    }
}
