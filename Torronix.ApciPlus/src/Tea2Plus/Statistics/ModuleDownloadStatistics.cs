/*
 * Collects the statistics for downloading one Software item. Blocks are appended through the
 * internal Add in the order they are reported. TotalTicks and CheckDownloadOfModule stay at 0 and
 * null until assembly code sets them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;

namespace Torronix.ApciPlus.Tea2Plus.Statistics
{
    public class ModuleDownloadStatistics
    {
        private readonly List<BlockTransferStatistics> blocks = new List<BlockTransferStatistics>();

        internal ModuleDownloadStatistics(Software software)
        {
            this.Software = software;
        }

        public Int64 TotalTicks { get; internal set; }
        public CheckDownloadOfModuleStatistics CheckDownloadOfModule { get; internal set; }
        public Software Software { get; private set;  }
        /// <summary>
        /// AsReadOnly wraps the live list, so blocks added later also show through a wrapper
        /// obtained earlier.
        /// </summary>
        public ReadOnlyCollection<BlockTransferStatistics> Blocks { get { return this.blocks.AsReadOnly(); } }

        internal void Add(BlockTransferStatistics block)
        {
            this.blocks.Add(block);
        }
    }
}
