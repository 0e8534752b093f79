/*
 * Runs an OAuth2 sign-in against the configured authorization and token endpoints and answers
 * session questions from the stored tokens. GetAuthenticationFlow builds the browser URL.
 * StartSession reads the redirect that the browser returned: it either exchanges the code through
 * ITokenEndpoint or stores the implicit access token directly. Later calls read tokens back from
 * IJwtStorage rather than keeping them in fields, so storage is the only shared state. Expiry
 * comes from the token's exp value through IJwtDecoder. GetAccessToken renews an expired token
 * through RefreshToken when a refresh token is stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.Security.OAuth2;
using Torronix.Apis.Security.Users;

namespace BeldaRen.Authentication
{
    /// <summary>
    /// Signs the user in with PingFederate and keeps the session: the tokens live in the given
    /// storage, their expiry and user are read from the access token, and an expired access token is
    /// renewed with the refresh token.
    /// </summary>
    public class Authenticator : IAuthenticationService
    {
        private readonly IPingFederateConfig config;
        private readonly ITokenEndpoint tokenEndpoint;
        private readonly IJwtStorage jwtStorage;
        private readonly IJwtDecoder jwtDecoder;
        private readonly ILog log;

        public Authenticator(IPingFederateConfig config, ITokenEndpoint tokenEndpoint, IJwtStorage jwtStorage, IJwtDecoder jwtDecoder, ILog log)
        {
            this.config = config;
            this.tokenEndpoint = tokenEndpoint;
            this.jwtStorage = jwtStorage;
            this.jwtDecoder = jwtDecoder;
            this.log = log;
        }

        public AuthenticationFlow GetAuthenticationFlow(AuthenticationFlowType flowType)
        {
            // Any flow type other than AuthorizationCode is sent as the implicit "token" response
            // type.
            var responseType = flowType == AuthenticationFlowType.AuthorizationCode ? "code" : "token";
            // The client id, redirect URI and scope are percent-escaped. The redirect URI sent
            // here comes from the same config value that the code exchange sends later.
            var url = config.AuthorizationEndpointUrl
                      + "?client_id=" + Uri.EscapeDataString(config.ClientId)
                      + "&response_type=" + responseType
                      + "&redirect_uri=" + Uri.EscapeDataString(config.RedirectUri)
                      + "&scope=" + Uri.EscapeDataString(config.Scope);
            return new AuthenticationFlow(flowType, url);
        }

        /// <summary>
        /// Reads the answer that the browser brought back to the redirect URI and stores the tokens
        /// it leads to: the authorization code is exchanged at the token endpoint, an implicit
        /// answer carries the access token itself.
        /// </summary>
        public async Task<bool> StartSession(AuthenticationRequest request, string redirectUri)
        {
            var uri = new Uri(redirectUri);
            // The code flow returns its values in the query and the implicit flow in the fragment,
            // so the part that is read depends on the flow type. An empty part gives no parameters
            // and ends in one of the missing-value exceptions below.
            var parameters = ParseParameters(request.Flow.FlowType == AuthenticationFlowType.AuthorizationCode ? uri.Query : uri.Fragment);
            // The error parameter is checked first, so it wins even when a code or a token is also
            // present.
            if (parameters.TryGetValue("error", out var error))
            {
                throw new InvalidAuthenticationResponseException("PingFederate refused the sign-in: " + error);
            }

            if (request.Flow.FlowType == AuthenticationFlowType.AuthorizationCode)
            {
                if (!parameters.TryGetValue("code", out var code))
                {
                    throw new InvalidAuthenticationResponseException("No authorization code in " + redirectUri);
                }

                // Sends the configured redirect URI, not the URI received, because OAuth2 requires
                // the exchange to repeat the redirect URI used in the authorization URL.
                var response = await tokenEndpoint.GetToken(new AccessTokenRequest(code, config.RedirectUri, config.ClientId, config.ClientSecret));
                await StoreTokens(response);
                return true;
            }

            if (!parameters.TryGetValue("access_token", out var accessToken))
            {
                throw new InvalidAuthenticationResponseException("No access token in " + redirectUri);
            }

            // Only the access token is stored on this path; any refresh token already in storage
            // is left as it is.
            await jwtStorage.StoreToken(accessToken);
            return true;
        }

        public async Task<bool> IsLoggedIn()
        {
            var token = await jwtStorage.GetStoredToken();
            // A stored but expired token counts as logged out, even when a refresh token could
            // renew it.
            return !string.IsNullOrEmpty(token) && !IsExpired(token);
        }

        public async Task LogOut()
        {
            await jwtStorage.RemoveStoredToken();
            await jwtStorage.RemoveStoredRefreshToken();
        }

        public async Task<User> GetCurrentUser()
        {
            // Throws when no token is stored but does not check expiry, so an expired token still
            // yields its user.
            return jwtDecoder.GetUserInfo(await GetStoredTokenOrThrow());
        }

        public async Task<DateTime> GetSessionExpiryTime()
        {
            return ExpiryTime(await GetStoredTokenOrThrow());
        }

        public async Task<bool> HasRefreshToken()
        {
            return !string.IsNullOrEmpty(await jwtStorage.GetStoredRefreshToken());
        }

        public async Task RefreshToken()
        {
            var refreshToken = await jwtStorage.GetStoredRefreshToken();
            // Throws when no refresh token is stored, so callers that only want to renew when
            // possible ask HasRefreshToken first, as GetAccessToken does.
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new UserNotLoggedInException("No refresh token is stored.");
            }

            log.Info("Refreshing the access token.");
            var response = await tokenEndpoint.RefreshToken(new RefreshTokenRequest(refreshToken, config.ClientId, config.ClientSecret));
            await StoreTokens(response);
        }

        public async Task<string> GetAccessToken()
        {
            var token = await GetStoredTokenOrThrow();
            if (!IsExpired(token))
            {
                return token;
            }

            if (!await HasRefreshToken())
            {
                throw new JwtTokenExpiredException("The access token has expired and no refresh token is stored.");
            }

            await RefreshToken();
            // The token is read back from storage, so the value returned is the one StoreTokens
            // just wrote.
            return await jwtStorage.GetStoredToken();
        }

        private async Task StoreTokens(TokenResponse response)
        {
            await jwtStorage.StoreToken(response.JwtToken);
            // The refresh token is replaced only when the answer brings one, so an answer without
            // it keeps the earlier refresh token usable.
            if (!string.IsNullOrEmpty(response.RefreshToken))
            {
                await jwtStorage.StoreRefreshToken(response.RefreshToken);
            }
        }

        private async Task<string> GetStoredTokenOrThrow()
        {
            var token = await jwtStorage.GetStoredToken();
            if (string.IsNullOrEmpty(token))
            {
                throw new JwtTokenNotAvailableInStorageException("No access token is stored; the user is not logged in.");
            }

            return token;
        }

        private bool IsExpired(string token)
        {
            // A token whose expiry equals the current time already counts as expired.
            return ExpiryTime(token) <= DateTime.UtcNow;
        }

        private DateTime ExpiryTime(string token)
        {
            // The decoder returns exp in Unix seconds. Example: 3600 becomes one hour after the
            // Unix epoch, in UTC.
            return DateTimeOffset.FromUnixTimeSeconds(jwtDecoder.GetExpiryTime(token)).UtcDateTime;
        }

        private static Dictionary<string, string> ParseParameters(string part)
        {
            var parameters = new Dictionary<string, string>();
            // A leading '?' or '#' is removed, and empty pieces between '&' are skipped. Example:
            // "#access_token=a%2Bb&&x=1" gives access_token "a+b" and x "1".
            foreach (var pair in part.TrimStart('?', '#').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                // A piece with no '=' (index -1) or with an empty name (index 0) fails the whole
                // parse. An empty value, as in "state=", is accepted.
                if (separator <= 0)
                {
                    throw new QueryStringParsingException("Unable to read '" + pair + "' in the sign-in answer.");
                }

                // If a name appears again later in the string, its value overwrites the earlier
                // one.
                parameters[Uri.UnescapeDataString(pair.Substring(0, separator))] = Uri.UnescapeDataString(pair.Substring(separator + 1));
            }

            return parameters;
        }
    }
}
