using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.FingerprintRequest;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for FingerprintRequestAsyncCompleted events
    /// </summary>
    public delegate void FingerprintRequestAsyncCompletedEvent(object sender, FingerprintRequest.IFingerprintRequestAsyncCompletedArgs args);

    /// <summary>
    /// Handler for FingerprintProgressChanged events
    /// </summary>
    public delegate void FingerprintRequestProgressChangedEvent(object sender, FingerprintRequest.IFingerprintRequestProgressChangedArgs args);

    /// <summary>
    /// Reads the fingerprint of the node given to SetNode, limited by Filter. Execute blocks and
    /// throws ArchitectureNotFoundException when no architecture node responds, along with the
    /// other listed exceptions. ExecuteAsync passes userState to the AsyncOpCompleted handler. Set
    /// Connection before executing.
    /// </summary>
    public interface IFingerprintRequest : ICommand
    {
        /// <summary> 
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="ArchitectureNotFoundException">No vehicle architecture node responded. Set true to successfull exit with zero results, otherwise generate exception.</exception>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <exception cref="ProcessControlWriteFailedException"></exception>
        /// <exception cref="NoResponseException">No response from node</exception>
        /// <returns></returns>
        IFingerprintResults Execute();

        /// <summary>
        /// Starts and executes the fingerprint request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event FingerprintRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event FingerprintRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The node to send and receive a request to/from
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// The filter to use when sending the fingerprint request
        /// </summary>
        IFingerprintFilter Filter { get; set; }
    }
}
