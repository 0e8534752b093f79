namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765
{
    /// <summary>
    /// Fixed trace messages for entering and leaving a method.
    /// </summary>
    internal static class LogMessage
    {
        public const string ENTERING = "Entering";

        public const string LEAVING = "Leaving";
    }
}
