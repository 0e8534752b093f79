/*
 * OAuth2 client settings: id, redirect URI, scope and endpoint URLs, plus a settable secret with
 * an availability flag.
 */
namespace Torronix.Apis.Security
{
    public interface IClientConfig
    {
        string ClientId { get; }
        string RedirectUri { get; }
        string Scope { get; }
        string AuthorizationEndpointUrl { get; }
        string TokenEndpointUrl { get; }
        string ClientSecret { get; set; }
        bool ClientSecretAvailable { get; }

    }
}
