/*
 * Selects which OAuth2 flow GetAuthenticationFlow returns: implicit or authorization code.
 */
namespace Torronix.Apis.Security.OAuth2
{
    public enum AuthenticationFlowType
    {
        Implicit, AuthorizationCode
    }
}
