/*
 * What a Tea2 software download reports: its progress (steps of the driver's download with the
 * bus speed and retries), the statistics of a finished download and the arguments of its progress
 * and completion events.
 */
using System;
using System.ComponentModel;
using Torronix.ApciPlus.ApciWrapper;

namespace Torronix.ApciPlus.Tea2
{
    /// <summary>
    /// The progress of a download as the driver reports it.
    /// </summary>
    public class SoftwareDownloadProgress : ISoftwareDownloadProgress
    {
        public SoftwareDownloadProgress(ApciDef.ProgressStruct progress)
        {
            StepCount = progress.stepCount;
            NoOfSteps = progress.noOfSteps;
            StepType = (StepType)progress.stepType;
            StepTypeCount = progress.stepTypeCount;
            NoOfStepType = progress.noOfStepType;
            StepTypeId = progress.stepTypeId;
            Retry = progress.retry;
            Baudrate = progress.baudrate;
        }

        /// <summary>
        /// Steps done in percent, e.g. 3 of 12 steps give 25.
        /// </summary>
        public int ProgressPercentage => ProgressPartsPerTenThousand / 100;

        public int ProgressPartsPerTenThousand => NoOfSteps == 0 ? 0 : (int)(StepCount * 10000L / NoOfSteps);

        public uint StepCount { get; }

        public uint NoOfSteps { get; }

        public StepType StepType { get; }

        public byte StepTypeCount { get; }

        public byte NoOfStepType { get; }

        public byte StepTypeId { get; }

        public byte Retry { get; }

        public uint Baudrate { get; }
    }

    /// <summary>
    /// How a finished download went: when it ran, at which bus speed and how many retries it took.
    /// </summary>
    public class SoftwareDownloadStatistics
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public uint Baudrate { get; set; }

        public int Retries { get; set; }

    }

    public class SoftwareDownloadProgressChangedArgs : ProgressChangedEventArgs
    {
        public SoftwareDownloadProgressChangedArgs(SoftwareDownloadProgress progress, object userState)
            : base(progress.ProgressPercentage, userState)
        {
            Progress = progress;
        }

        public SoftwareDownloadProgress Progress { get; }
    }

    public class SoftwareDownloadAsyncCompletedArgs : AsyncCompletedEventArgs
    {
        public SoftwareDownloadAsyncCompletedArgs(ISoftwareDownloadResults results, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            Results = results;
        }

        public ISoftwareDownloadResults Results { get; }
    }
}
