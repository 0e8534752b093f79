using Torronix.ApciPlus.Architecture.Commands.ParameterUpdate;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Writes parameters that are queued as node and parameter pairs. AddParameter and
    /// AddParameterRange append to the queue, and ClearParameters empties it before the command is
    /// reused. The Parameters list is get-only. DataSources supplies feature information. Because
    /// the command is fingerprintable, a fingerprint can accompany the write. Execute blocks and
    /// raises the listed exceptions, while ExecuteAsync passes userState to the AsyncOpCompleted
    /// handler.
    /// </summary>
    public interface IParameterUpdate : ICommand, IFingerprintable
    {
        /// <summary>
        /// Container for parameters contained within node objects
        /// </summary>
        IList<KeyValuePair<INode, IParameter>> Parameters { get; }

        /// <summary>
        /// Adds a parameter to be updated
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parameter"></param>
        void AddParameter(INode node, IParameter parameter);

        /// <summary>
        /// Adds a range of parameters to be updated
        /// </summary>
        /// <param name="node"></param>
        /// <param name="parameters"></param>
        void AddParameterRange(INode node, IEnumerable<IParameter> parameters);

        /// <summary>
        /// Clears the internal list of parameters to update
        /// </summary>
        void ClearParameters();
        
        /// <summary>
        /// List of datasources used for fetching information on features and capabilities
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// The connection to use while executing the request.
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The properties to use while executing the request
        /// </summary>
        IParameterUpdateProperties Properties { get; set; }
        
        /// <summary> 
        /// Executes the request synchronously
        /// </summary>
        /// <exception cref="VehicleInterfaceException"></exception>
    /// <exception cref="LowBatteryVoltageException"/>
        /// <exception cref="AccessDeniedException">Connection failed. Access denied. Proper unlocking is needed to perform the request.</exception>
        /// <exception cref="NegativeResponseException">Connection failed. Node rejected the request.</exception>
        /// <exception cref="ArchitectureResolveException">A internal protocol resolve error occurred</exception>
        /// <returns></returns>
        IParameterUpdateResults Execute();

        /// <summary>
        /// Starts and executes the paramterupdate asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event ParameterUpdateAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event ParameterUpdateProgressChangedEvent ProgressChanged;
    }
}
