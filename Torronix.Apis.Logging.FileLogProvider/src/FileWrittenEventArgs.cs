/*
 * Carries the path of the log file a flush just wrote to.
 */
using System;

namespace Torronix.Apis.Logging.FileLogProvider
{
    public class FileWrittenEventArgs : EventArgs
    {
        public FileWrittenEventArgs(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
