using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.Fault;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for FaultCountRequestAsyncCompleted events
    /// </summary>
    public delegate void FaultCountRequestAsyncCompletedEvent(object sender, Fault.IFaultCountRequestAsyncCompletedArgs args);

    /// <summary>
    /// Handler for FaultCountRequestProgressChanged events
    /// </summary>
    public delegate void FaultCountRequestProgressChangedEvent(object sender, Fault.IFaultCountRequestProgressChangedArgs args);

    /// <summary>
    /// Counts faults on the single node given to SetNode, optionally narrowed by Filter. Unlike
    /// fault clearing, this command takes no data source list. Execute blocks and raises the listed
    /// exceptions on access denial, negative response or no response. ExecuteAsync reports progress
    /// and then completion, handing back userState. Set Connection before executing.
    /// </summary>
    public interface IFaultCountRequest : ICommand
    {

        /// <summary> 
        /// Executes the request synchronously with specified node.
        /// </summary>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <exception cref="ProcessControlWriteFailedException"></exception>
        /// <exception cref="NoResponseException">No response from node</exception>
        /// <returns></returns>
        IFaultCountResults Execute();

        /// <summary>
        /// Starts and executes the faultcode request asynchronously with a specified node
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event FaultCountRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event FaultCountRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The node to send and receive a request to/from
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// The faultfilter to use when sending the faultcode request
        /// </summary>
        IFaultFilter Filter { get; set; }
    }
}
