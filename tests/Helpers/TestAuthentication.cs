/*
 * Fakes authentication for tests. The access token is "token-" plus TokenNumber, which starts at
 * 1, and each RefreshToken call raises it by one. Tests set LoggedIn and CanRefresh to choose what
 * IsLoggedIn and HasRefreshToken report.
 */
using System;
using System.Threading.Tasks;
using Torronix.Apis.Security;
using Torronix.Apis.Security.OAuth2;
using Torronix.Apis.Security.Users;

namespace BeldaRen.Tests.Helpers
{
    /// <summary>
    /// Hands out a numbered access token; RefreshToken moves to the next number.
    /// </summary>
    public class TestAuthentication : IAuthenticationService
    {
        /// <summary>
        /// After two refreshes, GetAccessToken returns "token-3".
        /// </summary>
        public int TokenNumber = 1;
        public bool LoggedIn;
        public bool CanRefresh = true;

        /// <summary>
        /// Any request for an authentication flow throws.
        /// </summary>
        public AuthenticationFlow GetAuthenticationFlow(AuthenticationFlowType flowType) => throw new NotSupportedException();
        public Task<bool> IsLoggedIn() => Task.FromResult(LoggedIn);
        public Task LogOut() => Task.CompletedTask;
        public Task<User> GetCurrentUser() => Task.FromResult(new User { Username = "mechanic", UserId = "42" });
        /// <summary>
        /// The session always ends one hour after this call.
        /// </summary>
        public Task<DateTime> GetSessionExpiryTime() => Task.FromResult(DateTime.UtcNow.AddHours(1));
        public Task<bool> HasRefreshToken() => Task.FromResult(CanRefresh);

        public Task RefreshToken()
        {
            TokenNumber++;
            return Task.CompletedTask;
        }

        public Task<string> GetAccessToken() => Task.FromResult("token-" + TokenNumber);
    }
}
