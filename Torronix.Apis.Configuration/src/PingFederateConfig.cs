namespace Torronix.Apis.Configuration
{
    /// <summary>PingFederate config wrapper</summary>
    /// <seealso cref="Torronix.Apis.Configuration.BasePingFederateConfig" />
    public class PingFederateConfig : BasePingFederateConfig
    {
        /// <summary>Initializes a new instance of the <see cref="PingFederateConfig" /> class.</summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="redirectUri">The redirect URI.</param>
        /// <param name="baseUrl">The base URL.</param>
        public PingFederateConfig(string clientId, string clientSecret, string redirectUri, string baseUrl)
        {
            // Values are stored as passed, with no null or empty checks; a missing setting only
            // shows up when it is used.
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.RedirectUri = redirectUri;
            this.BaseUrl = baseUrl;
        }

        /// <inheritdoc />
        public override string ClientSecret { get; }

        /// <inheritdoc />
        public override string ClientId { get; }

        /// <inheritdoc />
        public override string RedirectUri { get; }

        /// <inheritdoc />
        public override string BaseUrl { get; }
    }
}
