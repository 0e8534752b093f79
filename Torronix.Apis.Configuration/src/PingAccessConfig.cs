namespace Torronix.Apis.Configuration
{
    /// <summary>App config wrapper for PingAccess. Contains base URL and Azure subscription key </summary>
    /// <seealso cref="IPingAccessConfig" />
    public class PingAccessConfig : IPingAccessConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PingAccessConfig" /> class.
        /// </summary>
        public PingAccessConfig(string baseUrl, string azureSubscriptionKey)
        {
            this.BaseUrl = baseUrl.EndsWith("/") ? baseUrl.TrimEnd('/') : baseUrl;
            this.AzureSubscriptionKey = azureSubscriptionKey;
        }

        /// <inheritdoc />
        public string BaseUrl { get; }

        /// <inheritdoc />
        public string AzureSubscriptionKey { get; }
    }
}
