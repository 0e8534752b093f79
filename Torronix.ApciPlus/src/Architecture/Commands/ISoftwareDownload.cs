using System;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Delegate to get the CryptographicKey (66) from the PC
    /// </summary>
    /// <param name="pblPartNumber">PBL part number with spare part status</param>
    /// <param name="seed">5-byte seed</param>
    /// <returns>5-byte key that should be sent back</returns>
    public delegate byte[] GetKeyForPrimaryBootloaderApproval(string pblPartNumber, byte[] seed);

    /// <summary>
    /// A service that uses the UDS protocol i.e. Keyword Protocol 2000 1.99 over ISO15765 (CAN)
    /// and DoIP (Ethernet) for transferring OTA software packages to a vehicle node. The node which is the
    /// destination of the StartRoutine218 service must be in a state that enables writing to flash. This is
    /// typically accompished by using VehicleModeRequest services before invoking a SoftwareDownload sequence.
    /// </summary>
    public interface ISoftwareDownload : ICommand, IDisposable, IFingerprintable
    {
        /// <summary>
        /// The connection to use while executing the request.
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// Additional control properties for the download
        /// </summary>
        ISequenceControl SequenceControl { get; set; }

        /// <summary>
        /// If set to true the Execute method will throw an exception 
        /// if any node in the download sequence rejected the SW bundle 
        /// or if the programming status node (SAID 0x82) could not be 
        /// found. This a more rigurous version for software download 
        /// development and setup. Default is false. 
        /// </summary>
        bool AbortOnNodeError { get; set; }

        /// <summary>
        /// If ProgrammingDependencies.dat requires the node to be
        /// manually approved as a Spare Part, then this delegate is
        /// used to fetch the correct 5-byte key generated in the PCS backend.
        /// </summary>
        GetKeyForPrimaryBootloaderApproval GetKeyForPrimaryBootloaderApproval { get; set; }

        /// <summary>
        /// The source and destination of the transfer.
        /// </summary>
        IDownloadSpecification Specification { get; set; }

        /// <summary>
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="ArchitectureNotFoundException">No node is programmable. Set the AbortOnNodeError control property to false, to successfully exit with zero results, otherwise exception is generated.</exception>
        /// <exception cref="AccessDeniedException">At least one node reported failure in programming step.</exception>
        /// <exception cref="SoftwareDownloadException">Software bundle didn't verify OK in nodes.</exception>
        /// <exception cref="ArchitectureResolveException">No VIN found in download specification, incorrect rule interpretation in Architecture Tool Library</exception>
        /// <exception cref="RequestCorrectlyReceivedResponsePendingException">Pending responses received</exception>
        /// <exception cref="Iso14229Exception"/>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <returns></returns>
        ISoftwareDownloadResults Execute();

        /// <summary>
        /// Starts and executes the request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event SoftwareDownloadAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event SoftwareDownloadProgressChangedEvent ProgressChanged;

        /// <summary>
        /// Gets the current progress report, when executing asynchronously.
        /// </summary>
        ISoftwareDownloadProgress GetProgress();
    }
}
