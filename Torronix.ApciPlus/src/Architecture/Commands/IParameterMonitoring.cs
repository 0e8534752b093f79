using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using System.Collections.ObjectModel;

namespace Torronix.ApciPlus.Architecture.Commands
{
    /// <summary>
    /// Polls Parameters on Node every MonitoringInterval until Stop is called. This command runs
    /// only asynchronously, because it has no Execute method. AlwaysReportProgress defaults to
    /// false and then reports only changed values; setting it true reports every read with its
    /// source timestamp. ReportCompleteHistoryOnCompletion also defaults to false, and setting it
    /// true costs more bandwidth. GetCurrentParametersHistories returns all data collected so far,
    /// even while monitoring is still running.
    /// </summary>
    public interface IParameterMonitoring : ICommand
    {
        /// <summary>
        ///The connection to use while executing the requests
        /// </summary>
        IConnection Connection { get; set; }

        /// <summary>
        /// The data of the parameters
        /// </summary>
        List<IParameter> Parameters { get; set; }

        /// <summary>
        /// Report progress even when the data value of one of the parameters hasnt changed when new data is gathered.
        /// 
        /// The reported progress contains the source timestamp of the parameter.
        /// 
        /// Default setting is false
        /// </summary>
        bool AlwaysReportProgress { get; set; }

        /// <summary>
        /// Report the full history for each Parameterhistory in the progress. This will be accompanied by an increase in bandwidth
        /// needed for the host to handle live data monitoring. 
        /// 
        /// Default setting is false.
        /// </summary>
        bool ReportCompleteHistoryOnCompletion { get; set; }

        /// <summary>
        /// Monitoring interval between each read
        /// </summary>
        uint MonitoringInterval { get; set; }

        /// <summary>
        /// The node whose parameters are monitored
        /// </summary>
        INode Node { get; set; }

       /// <summary>
       /// Returns a readonly-collection of the parameter histories that contain all the collected data sofar
       /// since the monitoring started.
       /// 
       /// Can also be triggered from the ProgressChanged event but that will give intermediate results
       /// when the execution is still running
       /// </summary>
        ReadOnlyCollection<IParameterHistory> GetCurrentParametersHistories();

        /// <summary>
        /// Executes the Parametermonitoring Request asynchronously
        /// </summary>
        /// <param name="userState">An optional user object that will be passed to the AsyncOpCompleted handler when the process is finished</param>
        void ExecuteAsync(object userState);

        /// <summary>
        /// Stops the Parametermonitoring when executed with ExecuteAsync.
        /// </summary>
        void Stop();

        /// <summary>
        /// Triggered when the asynchronous operation is completed
        /// </summary>
        event MonitoringAsyncCompletedEvent AsyncOpCompleted;

        /// <summary>
        /// Triggered when the asynchronous operation progress changes 
        /// </summary>
        event MonitoringProgressChangedEvent ProgressChanged;
    }
}
