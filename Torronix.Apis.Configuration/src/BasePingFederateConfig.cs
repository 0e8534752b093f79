namespace Torronix.Apis.Configuration
{
    using System;

    /// <summary>PingFederateConfig base class, contains properties and method used together with PingFederate</summary>
    /// <seealso cref="Torronix.Apis.Configuration.IPingFederateConfig" />
    public abstract class BasePingFederateConfig : IPingFederateConfig
    {
        /// <inheritdoc />
        public string AuthorizationEndpointUrl => this.BaseUrl + "/as/authorization.oauth2";

        /// <summary>Gets the token end point.</summary>
        /// <value>The token end point.</value>
        public string TokenEndPoint => this.BaseUrl + "/as/token.oauth2";

        /// <summary>Gets the logout URL.</summary>
        /// <param name="authorizationUrl">The authorization URL.</param>
        /// <returns>string.</returns>
        public string GetLogoutUrl(string authorizationUrl) => this.BaseUrl + "/idp/startSLO.ping?TargetResource=" + Uri.EscapeDataString(
                                        authorizationUrl);

        /// <inheritdoc />
        public string Scope => "masu";

        /// <inheritdoc />
        public abstract string ClientSecret { get; }

        /// <inheritdoc />
        public abstract string ClientId { get; }

        /// <inheritdoc />
        public abstract string RedirectUri { get; }

        /// <inheritdoc />
        public abstract string BaseUrl { get; }
    }
}
