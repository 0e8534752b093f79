namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciLogging
{
    /// <summary>
    /// Used for mocking the ApciLog LogFlush method
    /// </summary>
    public interface IApciLogFlusher
    {
        /// <summary>
        /// Flush logs.
        /// </summary>
        void Flush();
    }
}
