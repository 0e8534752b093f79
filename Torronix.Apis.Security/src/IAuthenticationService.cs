/*
 * Contract for a login session: it picks an OAuth2 flow, checks and ends the login, reads the
 * current user, expiry and access token, and refreshes tokens.
 */
using System;
using System.Threading.Tasks;
using Torronix.Apis.Security.OAuth2;
using Torronix.Apis.Security.Users;

namespace Torronix.Apis.Security
{
    public interface IAuthenticationService
    {
        AuthenticationFlow GetAuthenticationFlow(AuthenticationFlowType flowType);

        Task<bool> IsLoggedIn();
        Task LogOut();
        Task<User> GetCurrentUser();
        Task<DateTime> GetSessionExpiryTime();
        Task<bool> HasRefreshToken();
        Task RefreshToken();

        Task<string> GetAccessToken();
    }
}
