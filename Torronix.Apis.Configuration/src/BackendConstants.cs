namespace Torronix.Apis.Configuration
{
    /// <summary>BackendConstants used with the backend.</summary>
    public static class BackendConstants
    {
        /// <summary>Azure subscription key header</summary>
        public const string AzureSubscriptionKeyHeader = "x-gdsp-application-api-key";
    }
}
