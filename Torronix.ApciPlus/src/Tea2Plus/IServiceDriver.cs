/*
 * Sends a request with a settable timeout in milliseconds.
 */
namespace Torronix.ApciPlus.Tea2Plus
{
    public interface IServiceDriver
    {
        void SendRequest();

        int TimeoutMs { get; set; }
    }
}
