using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRequest;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus.Commands;
using System.Collections.Generic;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Lists the tests of the node given to SetNode. DataSources is get-only and must not be null;
    /// it supplies captions, definitions and bindings. Filter drops unwanted tests when it is set,
    /// and Properties selects which details are fetched. This command has no Connection property.
    /// Execute blocks and raises the listed exceptions, while ExecuteAsync passes userState to the
    /// AsyncOpCompleted handler.
    /// </summary>
    public interface IOnVehicleTestRequest : ICommand
    {
        /// <summary>
        /// The DataSources to use when retrieving information about the tests. (Caption, Definition, Bindings)
        /// Cannot be null
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// Sets the node to connect to
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// If set will be used filter away unwanted tests.
        /// </summary>
        IFilterExpression<ITestFilter> Filter { get; set; }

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
        IOnVehicleTestRequestResults Execute();

        /// <summary> 
        /// Starts and executes the OnVehicleTestRequest asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// TestProperties that should be requested when retrieving test information. This includes captions, definitions, status codes.
        /// </summary>
        ITestProperties Properties { get; set; }

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event TestRequestAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event TestRequestProgressChangedEvent ProgressChanged;
    }
}
