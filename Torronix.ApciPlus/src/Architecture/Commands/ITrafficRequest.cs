using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Monitors traffic on the connection for DurationMs milliseconds, where 0 means it never ends
    /// on its own. In that case only CancelAsync, used with ExecuteAsync, stops it, because a
    /// blocking Execute would not return. ExecuteAsync passes userState to the AsyncOpCompleted
    /// handler.
    /// </summary>
    public interface ITrafficRequest : ICommand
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
		ITrafficRequestResults Execute();

        /// <summary>
        /// Starts and executes the request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState = null);

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// If 0 traffic will be monitored forever
        /// </summary>
        int DurationMs { get; set; }

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event TrafficRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event TrafficRequestProgressChangedEvent ProgressChanged;
    }
}
