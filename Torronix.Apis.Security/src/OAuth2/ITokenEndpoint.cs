using System.Threading.Tasks;

namespace Torronix.Apis.Security.OAuth2
{
    /// <summary>
    /// Exchanges an authorization code or a refresh token for a new token pair.
    /// </summary>
    public interface ITokenEndpoint
    {
        /// <summary>
        /// Generates the JWT from authorization code and client id/secret
        /// </summary>
        /// <param name="tokenRequest">Details to fetch authorization code</param>
        /// <returns>Authorization code Response</returns>
        Task<TokenResponse> GetToken(AccessTokenRequest tokenRequest);

        /// <summary>
        /// Generates the JWT from refresh token and client id/secret
        /// </summary>
        /// <param name="tokenRequest">Details to fetch authorization code</param>
        /// <returns>Refresh Token Response</returns>
        Task<TokenResponse> RefreshToken(RefreshTokenRequest tokenRequest);
    }
}
