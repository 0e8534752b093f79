using System;
using Torronix.ApciPlus.Architecture.Commands.FileTransfer;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for FileTransferAsyncCompleted events
    /// </summary>
    public delegate void FileTransferAsyncCompletedEvent(object sender, FingerprintRequest.IFileTransferAsyncCompletedArgs args);

    /// <summary>
    /// Handler for FileTransferProgressChanged events
    /// </summary>
    public delegate void FileTransferProgressChangedEvent(object sender, FingerprintRequest.IFileTransferProgressChangedArgs args);

    /// <summary>
    /// Transfers files to the node given to SetNode, following Specification and Control.
    /// AbortOnFileError defaults to true, which stops the transfer at the node's first file error
    /// report; with false the transfer goes on past such reports. Execute throws ArgumentException
    /// when a mandatory input is missing and NoFilesSpecifiedError when the specification names no
    /// files. Transfer and protocol failures come as the other listed exceptions. The command is
    /// IDisposable, so dispose it once it is no longer in use.
    /// </summary>
    public interface IFileTransfer : ICommand, IDisposable
    {
        /// <summary>
        /// The connection to use while executing the request.
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The node to connect to.
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// If true, services will abort ongoing transfer upon first response from node about file transfer error. 
        /// Default is true
        /// </summary>
        bool AbortOnFileError { get; set; }

        /// <summary>
        /// The destination of the transfer
        /// </summary>
        IFileTransferSpecification Specification { get; set; }

        /// <summary>
        /// Execution parameters of the file transfer
        /// </summary>
        IFileTransferControl Control { get; set; }

        /// <summary>
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="ArgumentException">A mandatory argument was not supplied</exception>
        /// <exception cref="ArchitectureNotFoundException">No vehicle architecture node responded</exception>
        /// <exception cref="VehicleInterfaceException">A miscellaneous exception has occurred with the J2534-compliant device</exception>
        /// <exception cref="AccessDeniedException">The node denied access to a particular diagnostic service.</exception>
        /// <exception cref="ReceiveFailedException">Some other issue occurred when reading the head unit response</exception>
		/// <exception cref="LowBatteryVoltageException">Engine start recommended or should be charged.</exception>
        /// <exception cref="WriteFailedException">Couldn't write data to the interface</exception>
        /// <exception cref="NegativeResponseException">The response was not accepted by the node</exception>
        /// <exception cref="TransferDataResponseException">Error in transfer data response</exception> 
        /// <exception cref="PrepareForDownloadResponseException">The response is not for a file transfer</exception>
        /// <exception cref="NoFilesSpecifiedError">No files are specified in the request</exception>
        /// <exception cref="ArchitectureResolveException">Failure to find the architecture</exception>
        /// <exception cref="FileTransferException">Node reported a file transfer error</exception>
        /// <returns></returns>
        IFileTransferResults Execute();

        /// <summary>
        /// Starts and executes the request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event FileTransferAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event FileTransferProgressChangedEvent ProgressChanged;

    }
}
