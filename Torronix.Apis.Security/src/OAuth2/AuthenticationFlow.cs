namespace Torronix.Apis.Security.OAuth2
{
    /// <summary>
    /// How a sign-in is started: the flow type and the authorization address that the browser opens.
    /// </summary>
    public class AuthenticationFlow
    {
        public AuthenticationFlow(AuthenticationFlowType flowType, string authorizationUrl)
        {
            FlowType = flowType;
            AuthorizationUrl = authorizationUrl;
        }

        public AuthenticationFlowType FlowType { get; }

        public string AuthorizationUrl { get; }
    }
}
