namespace Torronix.Apis.Security.OAuth2
{
    /// <summary>
    /// One sign-in in progress: the flow that was started, so that the answer the browser returns
    /// to the redirect URI can be read the same way (a code in the query, or a token in the
    /// fragment).
    /// </summary>
    public class AuthenticationRequest
    {
        public AuthenticationRequest(AuthenticationFlow flow)
        {
            Flow = flow;
        }

        public AuthenticationFlow Flow { get; }
    }
}
