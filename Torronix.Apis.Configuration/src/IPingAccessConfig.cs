namespace Torronix.Apis.Configuration
{
    /// <summary>Config used with PingAccess.</summary>
    /// <seealso cref="Torronix.Apis.Configuration.IConfig" />
    public interface IPingAccessConfig : IConfig
    {
        /// <summary>Gets the base URL used with PingAccess.</summary>
        /// <value>The base URL.</value>
        string BaseUrl { get; }

        /// <summary>Gets the Azure subscription key.</summary>
        /// <value>The Azure subscription key.</value>
        string AzureSubscriptionKey { get; }
    }
}
