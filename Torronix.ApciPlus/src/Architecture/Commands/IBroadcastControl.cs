using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for BroadcastControlAsyncCompleted events
    /// </summary>
    public delegate void BroadcastControlAsyncCompletedEvent(object sender, BroadcastControl.IBroadcastControlAsyncCompletedEventArgs args);

    /// <summary>
    /// Handler for BroadcastControlProgressChanged events
    /// </summary>
    public delegate void BroadcastControlProgressChangedEvent(object sender, BroadcastControl.IBroadcastControlProgressChangedEventArgs args);

    /// <summary>
    /// Tells the listed nodes to start broadcasting all supported data, or to stop broadcasting it,
    /// depending on EnableBroadcast, which defaults to true. Nodes is get-only and never null, so
    /// callers add to it rather than replacing it. Execute blocks the caller and reports failures
    /// as the exceptions listed on it, while ExecuteAsync passes userState through to the
    /// AsyncOpCompleted handler. Set Connection before executing.
    /// </summary>
    public interface IBroadcastControl : ICommand
    {
        /// <summary> 
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="ArchitectureNotFoundException">No vehicle architecture node responded. Set true to successfull exit with zero results, otherwise generate exception.</exception>
        /// <exception cref="VehicleInterfaceException"></exception>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="SignallingConnectionException"></exception>
        /// <exception cref="LowBatteryVoltageException"/>
        /// <returns></returns>
        IBroadcastControlResults Execute();

        /// <summary>
        /// Starts and executes the request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event BroadcastControlAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event BroadcastControlProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The nodes that broadcast data should be send to    
        /// Cannot be null
        /// </summary>
        IList<INode> Nodes { get; }

        /// <summary>
        /// Ture stands for ecu broadcasting all supported data 
        /// False stands for ecu stop broadcasting all specific data
        /// Default in ApciPlus is true
        /// </summary>
        bool EnableBroadcast { get; set; }
    }
}
