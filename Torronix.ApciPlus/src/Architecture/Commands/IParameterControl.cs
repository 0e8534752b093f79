using System;
using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Applies Action to the InputOutput parameter on the node given to SetNode. After
    /// ShortTermAdjustment or FreezeCurrentState, run ReturnControlToNode to hand the output back
    /// to the node. DataSources is get-only and supplies the available parameters. Execute blocks
    /// and raises the listed exceptions, while ExecuteAsync passes userState to the
    /// AsyncOpCompleted handler.
    /// </summary>
    public interface IParameterControl : ICommand
    {
        /// <summary>
        /// List of datasources used for fetching all available parameters.
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// The connection to use while executing the requests
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// Sets the node of a parameter control
        /// </summary>
        /// <param name="node"></param>
        void SetNode(INode node);

        /// <summary>
        /// The control action to perform when executing
        /// </summary>
        ControlAction Action { get; set; }

        /// <summary>
        /// The input or output to control
        /// </summary>
        IParameter InputOutput { get; set; }

        /// <summary> 
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="ArchitectureNotFoundException">No vehicle architecture node responded. Set true to successfull exit with zero results, otherwise generate exception.</exception>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <returns></returns>
        IParameterControlResults Execute();

        /// <summary>
        /// Executes the parameterscan asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event ParameterControlAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event ParameterControlProgressChangedEvent ProgressChanged;
    }
}
