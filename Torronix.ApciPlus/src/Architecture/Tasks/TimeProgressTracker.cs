/*
 * Progress estimate from the time a task is expected to take: the share of that time that has
 * passed since the tracker was made, held below done until the task really is done.
 */
namespace Torronix.ApciPlus.Architecture.Tasks
{
    using System.Diagnostics;

    internal class TimeProgressTracker : IProgress
    {
        private const uint MaxBasisPointsBeforeDone = 9999;
        private readonly ulong estimatedMicroseconds;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        /// <param name="estimatedMicroseconds">The expected duration of the task, in microseconds.</param>
        public TimeProgressTracker(ulong estimatedMicroseconds)
        {
            this.estimatedMicroseconds = estimatedMicroseconds;
        }

        public uint EstimatePercentageDone()
        {
            return EstimateBasisPointsDone() / 100;
        }

        public uint EstimateBasisPointsDone()
        {
            if (estimatedMicroseconds == 0)
            {
                return 0;
            }

            ulong elapsedMicroseconds = (ulong)(stopwatch.Elapsed.Ticks / 10);
            ulong basisPoints = elapsedMicroseconds * 10000UL / estimatedMicroseconds;
            return basisPoints > MaxBasisPointsBeforeDone ? MaxBasisPointsBeforeDone : (uint)basisPoints;
        }
    }
}
