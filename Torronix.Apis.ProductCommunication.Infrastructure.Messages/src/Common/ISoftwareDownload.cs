using System;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Software Download interface to request software to be downloaded.
    /// </summary>
	internal interface ISoftwareDownload
    {
        /// <summary>
        /// Eventhandler with parameter, which notifies the client about how percent of the operation that is done.
        /// </summary>
        event EventHandler<SoftwareDownloadProgressChangedArgs> ProgressChanged;

        /// <summary>
        /// Event handler with arguments, which notifies the client when the operation has completed.
        /// </summary>
        event EventHandler<SoftwareDownloadAsyncCompletedArgs> AsyncOperationCompleted;

        /// <summary>
        /// Executes the software downlaod asynchronously.
        /// </summary>
	    void ExecuteAsync();
	}
}
