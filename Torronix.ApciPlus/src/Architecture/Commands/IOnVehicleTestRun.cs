using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Runs Test on the node given to SetNode. DataSources is get-only and must not be null. Stop
    /// ends a run started with ExecuteAsync, and GetProgress returns the current asynchronous
    /// progress report. Because the command is fingerprintable, a fingerprint can travel with the
    /// run. Execute blocks and raises the listed exceptions on access denial, negative response or
    /// resolve failure. Set Connection before executing.
    /// </summary>
    public interface IOnVehicleTestRun : ICommand, IFingerprintable
    {
        /// <summary>
        /// The DataSources to use when retrieving information about the tests
        /// Cannot be null
        /// </summary>
        IList<IDataSource> DataSources { get; }

        /// <summary>
        /// The connection to use while executing the request
        /// </summary>
        IConnection Connection { get; set; }
        
        /// <summary>
        /// Sets the node that gets the test
        /// </summary>
        void SetNode(INode node);

        /// <summary>
        /// The test to run
        /// </summary>
        IOnVehicleTestDefinition Test { get; set; }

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
        IOnVehicleTestRunResults Execute();

        /// <summary>
        /// Starts and executes the request asynchronously
        /// </summary>       
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Stops the test if the test is executed asynchronously
        /// </summary>
        void Stop();

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event TestRunAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event TestRunProgressChangedEvent ProgressChanged;

        /// <summary>
        /// Retrieves the current asynchronous progress report.
        /// </summary>
        ITestRunProgress GetProgress();
    }
}
