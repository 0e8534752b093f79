/*
 * Fixed caller name, client id and caller version, kept as internal compile-time constants.
 */
namespace Torronix.Apis.Nams
{
    // ReSharper disable once InconsistentNaming
    internal static class Config
    {
        public const string Caller = "mobilett";
        public const string ClientId = "000000";
        public const string CallerVersion = "2.5";
    }
}
