/*
 * Progress report for a file transfer that keeps a finer parts-per-ten-thousand value next to the
 * whole percentage.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.Architecture.Commands.FingerprintRequest;

namespace Torronix.ApciPlus.Architecture.Commands.FileTransfer
{
    /// <summary>Provides information about file transfer progress</summary>
	/// <remarks>
	///	You can subscribe to the ProgressChanged event of any FileTransfer class, such as DownloadFileAsyncBuilder, to get information about how the request is progressing.</remarks>
    public class FileTransferProgressChangedArgs : ProgressChangedEventArgs, IFileTransferProgressChangedArgs
    {
        /// <summary>
        /// The percentage is the basis points divided by 100 with integer division, so 9999 reports
        /// 99 percent and only 10000 reports 100. ProgressPartsPerTenThousand keeps the exact
        /// value.
        /// </summary>
        internal FileTransferProgressChangedArgs(Int32 progressBasisPoints, Object userState)
            : base(progressBasisPoints/100, userState)
        {
            ProgressPartsPerTenThousand = progressBasisPoints;
        }

        public Int32 ProgressPartsPerTenThousand { get; }

        #region IProgressChangedArgs Members

        Int32 IFileTransferProgressChangedArgs.ProgressPercentage
        {
            get { return this.ProgressPercentage; }
        }

        Object IFileTransferProgressChangedArgs.UserState
        {
            get { return this.UserState; }
        }
        #endregion
    }
}
