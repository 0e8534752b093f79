/*
 * Declares software download progress reporting: overall args with percentage, parts per ten
 * thousand, a stage and a per-node list; per-node entries with error, percentage and details of
 * step and bytes downloaded; a per-node result with an abort flag; and a holder pairing progress
 * args with completion args.
 */
using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    public interface ISoftwareDownloadDetails
    {
        ProgrammingTask Step { get; }

        /// <summary>
        /// As a uint this count ranges up to 4,294,967,295 bytes.
        /// </summary>
        uint TotalBytesDownloaded { get; }

        /// <summary>
        /// This typed Equals is an overload, not an override of object.Equals, so hash-based
        /// collections use object equality unless implementations override it too.
        /// </summary>
        bool Equals(ISoftwareDownloadDetails other);
    }

    public interface ISoftwareDownloadProgressChangedArgs
    {
        int ProgressPartsPerTenThousand { get; }

        IList<ISoftwareDownloadNodeProgress> NodeProgress { get; }

        ISoftwareDownloadStage Stage { get; }

        /// <summary>
        /// restartNodeProgress defaults to false; the merge rule is left to implementations.
        /// </summary>
        ISoftwareDownloadProgressChangedArgs Accumulate(ISoftwareDownloadProgressChangedArgs args,
            bool restartNodeProgress = false);

        int ProgressPercentage { get; }

        object UserState { get; }
    }

    public interface ISoftwareDownloadNodeProgress : INodable
    {
        Exception Error { get; }
        int ProgressPercentage { get; }
        ISoftwareDownloadDetails Details { get; }

        int ProgressPartsPerTenThousand { get; }
    }

    public interface ISoftwareDownloadNodeResult : INodable
    {
        Exception Error { get; }

        bool Aborted { get; }
    }

    public interface ISoftwareDownloadProgress
    {
        ISoftwareDownloadProgressChangedArgs Progress { get; set; }

        ISoftwareDownloadAsyncCompletedArgs Result { get; set; }
    }
}
