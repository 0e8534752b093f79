/*
 * Waits until a node answers again (after a reset, or once a new link to it is up): it sends
 * tester present every PollIntervalMs until the node answers positively, and fails when the node
 * has not answered within the timeout. The timeout comes from the package's hard reset time, else
 * the node's maximum hard reset time.
 */
using System;
using Torronix.ApciPlus.Architecture.Commands.SoftwareDownload;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class SingleEcuAwakeDetectTask : SequentialTaskSet
    {
        internal const int PollIntervalMs = 250;

        private readonly IApplicationLayerProvider provider;
        private readonly ushort ta;
        private readonly long timeoutMs;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private bool started;

        public SingleEcuAwakeDetectTask(IApplicationLayerProvider provider, ushort ta, int priority, long timeoutMs)
            : base(priority)
        {
            this.provider = provider;
            this.ta = ta;
            this.timeoutMs = timeoutMs;
            AddAttempt();
        }

        public EcuAwakeStatistics Statistics { get; private set; }

        /// <summary>
        /// The time a node may take to answer: the package's maximum hard reset time when it names
        /// one, else the node's.
        /// </summary>
        public static long GetEcuAwakeTimeout(IProgrammingPackage package, Tea2PlusNode node)
        {
            uint packageTime = package?.PackageProgrammingTimeouts?.MaximumHardResetMs ?? 0;
            if (packageTime > 0)
            {
                return packageTime;
            }

            return node?.MaximumResetTimes?.MaximumHardResetTime ?? MaximumResetTimes.DefaultMaximumHardResetTime;
        }

        public override void Execute()
        {
            lock (Lock)
            {
                if (!started)
                {
                    started = true;
                    stopwatch.ResetTicks();
                }
            }

            base.Execute();
        }

        private void AddAttempt()
        {
            var testerPresent = new TesterPresentTask(provider, ta, TAType.Physical, false, Priority);
            Add(new Shield<TesterPresentTask>(testerPresent));
            Add(new Cliff<TesterPresentTask>(testerPresent, Evaluate));
        }

        private void Evaluate(TesterPresentTask testerPresent)
        {
            long elapsedMs = TimeSpan.FromTicks(stopwatch.Ticks).Ticks / TimeSpan.TicksPerMillisecond;
            if (testerPresent.State == TaskState.Completed)
            {
                Statistics = new EcuAwakeStatistics(stopwatch.Ticks);
                return;
            }

            if (elapsedMs + PollIntervalMs > timeoutMs)
            {
                throw new TimeoutException(string.Format("Node {0:X} did not answer within {1} ms.", ta, timeoutMs), testerPresent.Exception);
            }

            Add(new Sleeper((ulong)PollIntervalMs * 1000, Priority));
            AddAttempt();
        }
    }
}
