/*
 * Holds one process-wide stream and encoding that ApplicationLog.Configure copies from a stream
 * configuration. The setters lock a shared object, but the getters read the fields without
 * locking.
 */
namespace Torronix.ApciPlus.Logging
{
    using System.IO;
    using System.Text;

    class StreamAppender
    {
        private static readonly object sync = new object();
        private static Stream stream;
        private static Encoding encoding;

        internal static Stream Stream
        {
            get { return stream; }
            set
            {
                lock (sync)
                {
                    stream = value;
                }
            }
        }

        internal static Encoding Encoding
        {
            get { return encoding; }
            set
            {
                lock (sync)
                {
                    encoding = value;
                }
            }
        }
    }
}
