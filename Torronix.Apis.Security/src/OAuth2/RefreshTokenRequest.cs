/*
 * Token request for the refresh_token grant that adds the grant type and the refresh token to the
 * client credentials.
 */
namespace Torronix.Apis.Security.OAuth2
{
    public class RefreshTokenRequest : TokenRequest
    {
        public RefreshTokenRequest(string refreshToken, string clientId, string clientSecret) : base(clientId, clientSecret)
        {
            parameters["grant_type"] = "refresh_token";
            parameters["refresh_token"] = refreshToken;
        }
    }
}
