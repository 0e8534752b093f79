namespace Torronix.Apis.Security.OAuth2
{
    public class AccessTokenRequest : TokenRequest
    {
        /// <summary>
        /// Builds the form body for an authorization code grant; the client id and secret come from
        /// the base constructor.
        /// </summary>
        public AccessTokenRequest(string authorizationCode, string redirectUri, string clientId, string clientSecret) : base(clientId, clientSecret)
        {
            parameters["grant_type"] = "authorization_code";
            parameters["code"] = authorizationCode;
            parameters["redirect_uri"] = redirectUri;
        }
    }
}
