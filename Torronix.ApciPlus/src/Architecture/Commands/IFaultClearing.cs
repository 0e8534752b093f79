using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for FaultClearingAsyncCompleted events
    /// </summary>
    public delegate void FaultClearingAsyncCompletedEvent(object sender, Fault.IFaultClearingAsyncCompletedArgs args);

    /// <summary>
    /// Handler for FaultClearingProgressChanged events 
    /// </summary>
    public delegate void FaultClearingProgressChangedEvent(object sender, Fault.IFaultClearingProgressChangedArgs args);

    /// <summary>
    /// Clears faults on one node through SetNode or on several through SetNodes, optionally
    /// restricted by Filter. DataSources is get-only and is used to identify nodes and their
    /// features, so callers fill it rather than replace it. Execute blocks and raises the listed
    /// exceptions, for example when the node denies access or gives no response. ExecuteAsync
    /// passes userState to the AsyncOpCompleted handler. Set Connection before executing.
    /// </summary>
    public interface IFaultClearing : ICommand
    {
        /// <summary> 
        /// Executes the request synchronouslys
        /// </summary>
        /// <exception cref="VehicleInterfaceException"></exception>
        /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <exception cref="ProcessControlWriteFailedException"></exception>
        /// <exception cref="NoResponseException">No response from node</exception>
        /// <returns></returns>
        IFaultClearingResults Execute();

        /// <summary>
        /// Starts and executes the faultclearing asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event FaultClearingAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event FaultClearingProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// List of datasources used for identifiying nodes and node features.
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// The node to send and receive a request to/from
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// The nodes to send and receive a request to/from
        /// </summary>
        void SetNodes(IList<INode> nodes);

        /// <summary>
        /// The faultfilter to use when sending the faultcode request
        /// </summary>
        IFaultFilter Filter { get; set; }
    }
}
