/*
 * Holds fixed caller identification strings as constants, visible only inside this assembly.
 */
namespace Torronix.Apis.ProductHistory
{
    internal static class Config
    {
        public const string ClientId = "000000";
        public const string Caller = "mobilett";
        public const string PartnerId = "BA0000";
        public const string CallerVersion = "2.5";
    }
}
