/*
 * Immutable pair of the access JWT and the refresh token returned by a token endpoint call.
 */
namespace Torronix.Apis.Security.OAuth2
{
    public class TokenResponse
    {
        public string JwtToken { get; }
        public string RefreshToken { get; }

        public TokenResponse(string jwtToken, string refreshToken)
        {
            JwtToken = jwtToken;
            RefreshToken = refreshToken;
        }
    }
}
