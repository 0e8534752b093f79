namespace Torronix.Apis.Configuration
{
    /// <summary>Config used together with PingFederate.</summary>
    /// <seealso cref="Torronix.Apis.Configuration.IConfig" />
    public interface IPingFederateConfig : IConfig
    {
        /// <summary>Gets the authorization endpoint URL.</summary>
        /// <value>The authorization endpoint URL.</value>
        string AuthorizationEndpointUrl { get; }

        /// <summary>Gets the token end point.</summary>
        /// <value>The token end point.</value>
        string TokenEndPoint { get; }

        /// <summary>Gets the logout URL.</summary>
        /// <param name="authorizationUrl">The authorization URL.</param>
        /// <returns>The logout URL.</returns>
        string GetLogoutUrl(string authorizationUrl);

        /// <summary>Gets the client secret.</summary>
        /// <value>The client secret.</value>
        string ClientSecret { get; }

        /// <summary>Gets the client identifier.</summary>
        /// <value>The client identifier.</value>
        string ClientId { get; }

        /// <summary>Gets the redirect URI.</summary>
        /// <value>The redirect URI.</value>
        string RedirectUri { get; }

        /// <summary>Gets the base URL.</summary>
        /// <value>The base URL.</value>
        string BaseUrl { get; }

        /// <summary>Gets the scope.</summary>
        /// <value>The scope.</value>
        string Scope { get; }
    }
}
