namespace Torronix.Apis.Logging
{
    public interface IBuffer
    {
        void Add(string message);

        /// <summary>
        /// Returns the held lines, oldest first, and empties the buffer.
        /// </summary>
        string[] Flush();
    }
}
