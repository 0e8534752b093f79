/*
 * Completion data for a software download, carrying download results together with cancellation,
 * error and user state.
 */
using Torronix.ApciPlus.Architecture.Results;
using System;

namespace Torronix.ApciPlus.Architecture.Commands.SoftwareDownload
{
    public interface ISoftwareDownloadAsyncCompletedArgs
    {
        ISoftwareDownloadResults Results { get; }

        bool Cancelled { get; }

        Exception Error { get; }

        object UserState { get; }
    }
}
