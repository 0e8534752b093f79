/*
 * Configures logging to a Stream that the caller supplies instead of a file. It inherits the
 * categories, the ISO-8859-1 encoding and the logger name from the base class, and stores the
 * stream as given.
 */
using System.IO;

namespace Torronix.ApciPlus.Logging
{
    public class ApplicationLogStreamConfiguration : ApplicationLogConfiguration
    {
        public ApplicationLogStreamConfiguration(LogCategory categories, Stream stream)
            : base(categories)
        {
            Stream = stream;
        }
        public ApplicationLogStreamConfiguration(LogCategory categories, Stream stream, string applicationLoggerName)
            : base(categories, applicationLoggerName)
        {
            Stream = stream;
        }
        public Stream Stream { get; private set; }
    }
}
