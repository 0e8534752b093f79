using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Commands.ParameterRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Reads parameters from the node given to SetNode. Filter applies both to the data sources and
    /// to the node. ParameterContext is optional and is passed to every data source. DataSources is
    /// get-only and supplies the parameter definitions. Execute blocks and throws
    /// ArchitectureNotFoundException when no architecture node responds, along with the other
    /// listed exceptions. ExecuteAsync reports progress and completion, handing back userState. Set
    /// Connection and Properties before executing.
    /// </summary>
    public interface IParameterRequest : ICommand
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
        /// Sets the node of a parameter request
        /// </summary>
        /// <param name="node"></param>
        void SetNode(INode node);

        /// <summary>
        /// The filter to use when fetching parameters; both from the data sources and the node
        /// </summary>
        IFilterExpression<IParameterFilter> Filter { get; set; }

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
        IParameterResults Execute();

        /// <summary>
        /// Executes the parameterscan asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState = null);

        /// <summary>
        /// The properties to use while executing the request
        /// </summary>
        IParameterProperties Properties { get; set; }

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event ParameterRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event ParameterRequestProgressChangedEvent ProgressChanged;

        /// <summary>
        /// An optional context to specify.
        /// 
        /// The context will be send to all the data sources and can be used as extra information for filters, for example. It's open and can contain anything.
        /// </summary>
        IParameterContext ParameterContext { get; set; }
    }
}
