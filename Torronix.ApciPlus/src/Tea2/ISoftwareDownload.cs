/*
 * Defines a Tea2 software download command. The caller sets the package, connection and bus speed,
 * then runs it with Execute for results or with ExecuteAsync and a user state. The ProgressChanged
 * and AsyncOpCompleted events carry progress and completion arguments, GetProgress can be polled,
 * and the results offer statistics and a text report.
 */
namespace Torronix.ApciPlus.Tea2
{
    using System.Collections.Generic;
    using Torronix.ApciPlus.Architecture.Commands;
    using Torronix.ApciPlus.Communication;
    using Torronix.ApciPlus.Utilities;

    public delegate void SoftwareDownloadAsyncCompletedEvent(object sender, SoftwareDownloadAsyncCompletedArgs args);
    public delegate void SoftwareDownloadProgressChangedEvent(object sender, SoftwareDownloadProgressChangedArgs args);

    public interface ISoftwareDownload : IMonitorable, IFingerprintable, ICommand
    {
        SoftwarePackage SoftwarePackage { get; set; }

        IConnection Connection { get; set; }

        ProgrammingBusSpeed ProgrammingBusSpeed { get; set; }

        ISoftwareDownloadResults Execute();
        void ExecuteAsync(object userState);

        event SoftwareDownloadAsyncCompletedEvent AsyncOpCompleted;
        event SoftwareDownloadProgressChangedEvent ProgressChanged;

        SoftwareDownloadProgress GetProgress();
    }

    public interface ISoftwareDownloadProgress
    {
        int ProgressPercentage { get; }
        /// <summary>
        /// Parts per ten thousand give a hundred times the resolution of ProgressPercentage; 4237
        /// here means 42.37 percent.
        /// </summary>
        int ProgressPartsPerTenThousand { get; }
        uint StepCount { get; }
        uint NoOfSteps { get; }
        StepType StepType { get; }
        byte StepTypeCount { get; }
        byte NoOfStepType { get; }
        byte StepTypeId { get; }
        byte Retry { get; }
        uint Baudrate { get; }
    }

    public interface ISoftwareDownloadResults
    {
        SoftwareDownloadStatistics SoftwareDownloadStatistics { get; }

        IEnumerable<string> CreateStatisticsReport();
    }
}
