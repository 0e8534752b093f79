using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Handler for DataSourceUpdateAsyncCompleted events
    /// </summary>
    public delegate void DataSourceUpdateAsyncCompletedEvent(object sender, DataSourceUpdate.IDataSourceUpdateAsyncCompletedArgs args);

    /// <summary>
    /// Handler for DataSourceUpdateProgressChanged events
    /// </summary>
    public delegate void DataSourceUpdateProgressChangedEvent(object sender, DataSourceUpdate.IDataSourceUpdateProgressChangedArgs args);

    /// <summary>
    /// Applies DataPatch using DataSource while the node is in programming mode. Neither property
    /// may be null when executing. Execute blocks and reports node rejection, missing responses or
    /// low battery as the listed exceptions. ExecuteAsync instead reports through ProgressChanged
    /// and finishes with AsyncOpCompleted, which receives userState.
    /// </summary>
    public interface IDataSourceUpdate : ICommand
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
        IDataSourceUpdateResults Execute();

        /// <summary> 
        /// Starts and executes the DataSourceUpdates asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event DataSourceUpdateAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event DataSourceUpdateProgressChangedEvent ProgressChanged;

        /// <summary>
        /// The DataPatches that should to be read when the node is in programming mode.
        /// Cannot be null
        /// </summary>
        DataSourceUpdate.IDataPatch DataPatch { get; set; }

        /// <summary>
        /// The DataSource that should to be read when the node is in programming mode.
        /// Cannot be null
        /// </summary>
        IDataSource DataSource { get; set; }
    }
}
