/*
 * Holds the authorization key an application supplies for software download.
 */
namespace Torronix.ApciPlus.Tools
{
    public static class ApiAuthorization
    {
        public static ulong SoftwareDownloadAuthorizationKey { get; set; }
    }
}
