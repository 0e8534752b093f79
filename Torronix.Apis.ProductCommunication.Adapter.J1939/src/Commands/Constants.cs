namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Commands
{
    /// <summary>
    /// Texts the requests write to the log.
    /// </summary>
    internal static class Constants
    {
        internal static class Trace
        {
            public const string Entering = "Entering";
            public const string Leaving = "Leaving";
        }
    }
}
