using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Extensions
{
    /// <summary>
    /// Software download of one TEA2 unit, with the transferable parameters that could not be
    /// patched into its package.
    /// </summary>
    internal interface IJ1587SoftwareDownload
    {
        /// <summary>
        /// Notifies how many percent of the download is done.
        /// </summary>
        event EventHandler<SoftwareDownloadProgressChangedArgs> ProgressChanged;

        /// <summary>
        /// Notifies when the download has completed.
        /// </summary>
        event EventHandler<SoftwareDownloadAsyncCompletedArgs> AsyncOperationCompleted;

        /// <summary>
        /// The transferable parameters that could not be patched into the package.
        /// </summary>
        List<IParameter> FailedParameters { get; }

        /// <summary>
        /// Starts the download.
        /// </summary>
        void ExecuteAsync();
    }
}
