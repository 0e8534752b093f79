using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Reads fault codes from one node. Filter selects which codes are asked for, and Properties
    /// controls how much detail each result carries. DataSources is get-only and identifies the
    /// node and its features. Execute blocks and raises the listed exceptions, while ExecuteAsync
    /// reports through ProgressChanged and AsyncOpCompleted, which receives userState. Set
    /// Connection and the node before executing.
    /// </summary>
    public interface IFaultRequest : ICommand
    {
        /// <summary> 
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <exception cref="ProcessControlWriteFailedException"></exception>
        /// <exception cref="NoResponseException">No response from node</exception>
        /// <returns></returns>
        IFaultResults Execute();

        /// <summary>
        /// Starts and executes the faultcode request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event FaultRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event FaultRequestProgressChangedEvent ProgressChanged;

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
        /// The faultfilter to use when sending the faultcode request
        /// </summary>
        IFaultFilter Filter { get; set; }

        /// <summary>
        /// Provides control for modulating detailed output of the request.
        /// </summary>
        IFaultProperties Properties { get; set; }
    }
}
