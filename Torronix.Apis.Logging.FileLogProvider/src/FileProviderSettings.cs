/*
 * Holds the provider's fixed options: the log directory, the message count that triggers a flush,
 * and the DateTime format used to name each file.
 */
namespace Torronix.Apis.Logging.FileLogProvider
{
    public class FileProviderSettings
    {
        public string DirectoryPath { get; }
        public int NumberOfLogsBeforeFlush { get; }
        public string NamingFormat { get; }

        public FileProviderSettings(string directoryPath, int numberOfLogsBeforeFlush, string namingFormat = "yyyy-MM-dd_HH_mm_ss")
        {
            this.DirectoryPath = directoryPath;
            this.NumberOfLogsBeforeFlush = numberOfLogsBeforeFlush;
            this.NamingFormat = namingFormat;
        }
    }
}
