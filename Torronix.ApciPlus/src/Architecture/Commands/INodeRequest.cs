using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Scans for nodes on the connection. DataSources is get-only and is used to identify each node
    /// and its features. Properties adds extra data to the scan, and Filter narrows it to a single
    /// ECU. Execute blocks and throws ArchitectureNotFoundException when no architecture node
    /// responds, along with the other listed exceptions. ExecuteAsync reports progress and
    /// completion, handing back userState.
    /// </summary>
    public interface INodeRequest : ICommand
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
        INodeResults Execute();

        /// <summary>
        /// Starts and executes the noderequest sequence asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState = null);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event NodeRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event NodeRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// List of datasources used for identifiying nodes and node features.
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// Extra properties to retrieve during a nodescan, such as Signalling Node, TCP/IP etc.
        /// </summary>
        INodeRequestProperties Properties { get; set; }

        /// <summary>
        /// Filter to search for a single specific ECU.
        /// </summary>
        INodeRequestFilter Filter { get; set; }
    }
}
