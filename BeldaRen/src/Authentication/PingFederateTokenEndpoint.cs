/*
 * Sends token requests to the configured token endpoint, both for the code exchange and for the
 * refresh. Both public methods hand their request to Post, which form-encodes it, checks the HTTP
 * status and builds a TokenResponse from the JSON answer. A failed status is logged and then
 * thrown, with the status and body in both messages.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Security.Exceptions;
using Torronix.Apis.Security.OAuth2;

namespace BeldaRen.Authentication
{
    /// <summary>
    /// Posts the token request form to the PingFederate token endpoint and reads the access token
    /// and refresh token from its JSON answer.
    /// </summary>
    public class PingFederateTokenEndpoint : ITokenEndpoint
    {
        private readonly IPingFederateConfig config;
        private readonly ILog log;

        public PingFederateTokenEndpoint(IPingFederateConfig config, ILog log)
        {
            this.config = config;
            this.log = log;
        }

        public Task<TokenResponse> GetToken(AccessTokenRequest tokenRequest)
        {
            return Post(tokenRequest);
        }

        public Task<TokenResponse> RefreshToken(RefreshTokenRequest tokenRequest)
        {
            return Post(tokenRequest);
        }

        private async Task<TokenResponse> Post(TokenRequest tokenRequest)
        {
            // A new HttpClient is created for each request and disposed when the request ends.
            using (var client = new HttpClient())
            {
                var content = new StringContent(tokenRequest.ToQueryString(), Encoding.UTF8, "application/x-www-form-urlencoded");
                var response = await client.PostAsync(config.TokenEndPoint, content);
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    log.Error($"Token request failed. Status: {response.StatusCode}. Response = {body}");
                    throw new AuthenticationException($"Token request failed. Status: {response.StatusCode}. Response = {body}");
                }

                var json = JObject.Parse(body);
                // JObject.Parse throws on a body that is not JSON. A missing field casts to null,
                // and Authenticator skips storing a null refresh token.
                return new TokenResponse((string)json["access_token"], (string)json["refresh_token"]);
            }
        }
    }
}
