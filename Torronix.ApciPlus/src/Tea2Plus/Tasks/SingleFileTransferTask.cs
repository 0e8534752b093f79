/*
 * Sends one file to the node as three queued requests: request file transfer (add file at the
 * server path), block transfer pulling data from Read, and transfer exit. A final step then closes
 * the local file. Execute copies the maximum block length granted by the request into the block
 * task once the request completes. The stream is opened on the first read and kept open, so each
 * block continues where the previous one ended.
 */
using System.IO;
using System.Linq;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class SingleFileTransferTask : SequentialTaskSet
    {
        private readonly IApplicationLayerProvider provider;

        public IFileTransferEntity Entity { get; }
        public ulong BytesToTransfer { get; }
        private readonly Tea2PlusNode node;

        private readonly RequestFileTransferTask requestFileTransferTask;

        private readonly BlockTransferTask blockTransferTask;
        private FileStream stream;
        /// <summary>
        /// Makes sure the granted block length is copied only once.
        /// </summary>
        private bool isMaxBlockSizeUpdated = false;

        public SingleFileTransferTask(IApplicationLayerProvider provider, Tea2PlusNode node, IFileTransferEntity entity, ulong fileSize, int priority) : base(priority)
        {
            this.provider = provider;
            this.node = node;
            Entity = entity;
            BytesToTransfer = fileSize;

            requestFileTransferTask = new RequestFileTransferTask(this.provider, Ta, TAType.Physical, ModeOfOperation.AddFile, entity.ServerFilePath, 0, fileSize, fileSize, priority);
            Add(requestFileTransferTask);

            blockTransferTask = new BlockTransferTask(provider, Ta, TAType.Physical, Read, priority);
            Add(blockTransferTask);

            var task = new RequestTransferExitTask(provider, Ta, TAType.Physical, priority);
            Add(task);

            Add(new Cliff(this, CleanUp));
        }

        private void CleanUp()
        {
            CloseFile();
        }

        public override void Execute()
        {
            // Checked on every Execute. The first call after the request completes copies the
            // length, and later calls skip it.
            if (!isMaxBlockSizeUpdated && requestFileTransferTask.State == TaskState.Completed)
            {
                blockTransferTask.MaxBlockLength = requestFileTransferTask.MaxBlockLength;
                isMaxBlockSizeUpdated = true;
            }

            base.Execute();
        }

        /// <summary>
        /// Returns at most maxNoOfBytes, trimmed to what was read, so the last block is shorter and
        /// an exhausted file yields an empty array. A 1000-byte file read 400 at a time gives 400,
        /// 400, 200, then 0.
        /// </summary>
        public byte[] Read(int maxNoOfBytes)
        {
            if (stream == null)
            {
                stream = File.OpenRead(Entity.TesterFilePath);
            }

            var buffer = new byte[maxNoOfBytes];
            int numberOfBytesRead = stream.Read(buffer, 0, maxNoOfBytes);
            return buffer.Take(numberOfBytesRead).ToArray();
        }

        private ushort Ta => node.Id.PhysicalAddress;

        /// <summary>
        /// Read by the parent task to sum progress across all files.
        /// </summary>
        public ulong Transfered => blockTransferTask.Transfered;

        public override void Dispose()
        {
            CloseFile();
            base.Dispose();
        }

        private void CloseFile()
        {
            if (stream != null)
            {
                stream.Close();
                stream = null;
            }
        }
    }
}
