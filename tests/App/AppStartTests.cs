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
    }
}
