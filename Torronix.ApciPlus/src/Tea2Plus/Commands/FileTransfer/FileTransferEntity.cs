/*
 * Pairs a tester-side file path with a server-side path for one transfer. Both are set once in the
 * constructor and cannot change.
 */
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;

namespace Torronix.ApciPlus.Tea2Plus.Commands.FileTransfer
{
    public class FileTransferEntity : IFileTransferEntity
    {
        public FileTransferEntity(string testerFilePath, string serverFilePath)
        {
            this.TesterFilePath = testerFilePath;
            this.ServerFilePath = serverFilePath;
        }

        public string TesterFilePath { get; }

        public string ServerFilePath { get; }
    }
}
