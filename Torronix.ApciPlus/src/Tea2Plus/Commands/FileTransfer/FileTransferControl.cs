/*
 * Holds the settings for a file transfer: whether to use DoIP and the IPAddress to use for it.
 * Both are fixed at construction; by default DoIP is off and the address is null.
 */
using System.Net;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;
using Torronix.ApciPlus.Architecture.Entities;

namespace Torronix.ApciPlus.Tea2Plus.Commands.FileTransfer
{
    public class FileTransferControl : IFileTransferControl
    {
        public FileTransferControl(bool useDoip = false, IPAddress tcpIpForDoip = null)
        {
            this.UseDoip = useDoip;
            this.TcpIpForDoip = tcpIpForDoip;
        }

        public bool UseDoip { get; }

        public IPAddress TcpIpForDoip { get; }
    }
}
