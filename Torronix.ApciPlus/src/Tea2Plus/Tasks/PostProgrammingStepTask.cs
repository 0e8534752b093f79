/*
 * Ends programming: every node that entered the programming session gets a hard reset (and is
 * waited for until it answers again), then all nodes are sent back to the default session
 * functionally, which also ends the pre-programming's DTC setting and communication control. Each
 * request is shielded, so a failing node does not keep the others in programming mode; the
 * failures are listed in PostProgrammingErrors. Statistics keep the time per reset and awakening
 * (by node address) and for the default session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torronix.ApciPlus.Architecture.Tasks;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Tea2Plus.Commands.SoftwareDownload;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Statistics;
using Torronix.ApciPlus.Utilities;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    internal class PostProgrammingStepTask : SequentialTaskSet
    {
        private readonly IDiagnosticServices appLayer;
        private readonly ushort sa;
        private readonly ushort functionalTa;
        private readonly ProgrammingManager programmingManager;
        private readonly Stopwatch stopwatch = new Stopwatch();
        private readonly Stopwatch stepStopwatch = new Stopwatch();
        private readonly Dictionary<string, EcuResetStatistics> resets = new Dictionary<string, EcuResetStatistics>();
        private readonly Dictionary<string, EcuAwakeStatistics> awakenings = new Dictionary<string, EcuAwakeStatistics>();
        private readonly List<ITask> shielded = new List<ITask>();
        private long defaultSessionTicks;

        public PostProgrammingStepTask(IDiagnosticServices appLayer, ushort sa, ushort functionalTa, ProgrammingManager programmingManager, int priority)
            : base(priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.functionalTa = functionalTa;
            this.programmingManager = programmingManager;
            Add(new Cliff(this, AddResets));
        }

        public PostProgrammingStepStatistics Statistics { get; private set; }

        public IEnumerable<Exception> PostProgrammingErrors
        {
            get
            {
                lock (Lock)
                {
                    return shielded.Where(t => t.State == TaskState.Failed && t.Exception != null).Select(t => t.Exception).ToList();
                }
            }
        }

        /// <summary>
        /// Runs when the step is reached, once programming has registered the nodes to reset.
        /// </summary>
        private void AddResets()
        {
            stopwatch.ResetTicks();
            int index = 1;
            var provider = new FixedApplicationLayerProvider(appLayer, sa);
            foreach (Tea2PlusNode node in programmingManager.ProgrammedNodes)
            {
                string key = node.Id.PhysicalAddress.ToString("X", CultureInfo.InvariantCulture);
                var reset = new EcuResetTask(appLayer, sa, node.Id.PhysicalAddress, TAType.Physical, false, (byte)ECUResetSubfunction.HardReset,
                                             node.MaximumResetTimes, Priority);
                var awake = new SingleEcuAwakeDetectTask(provider, node.Id.PhysicalAddress, Priority,
                                                         node.MaximumResetTimes?.MaximumHardResetTime ?? MaximumResetTimes.DefaultMaximumHardResetTime);
                Insert(index++, new Cliff(this, () => stepStopwatch.ResetTicks()));
                Insert(index++, Shielded(reset));
                Insert(index++, new Cliff<EcuResetTask>(reset, t => resets[key] = new EcuResetStatistics(stepStopwatch.ResetTicks())));
                Insert(index++, Shielded(awake));
                Insert(index++, new Cliff<SingleEcuAwakeDetectTask>(awake, t => awakenings[key] = new EcuAwakeStatistics(stepStopwatch.Ticks)));
            }

            var defaultSession = new DiagnosticSessionControlTask(appLayer, sa, functionalTa, TAType.Functional, true, SessionType.DefaultSession, Priority);
            Insert(index++, new Cliff(this, () => stepStopwatch.ResetTicks()));
            Insert(index++, Shielded(defaultSession));
            Insert(index, new Cliff(this, () =>
            {
                defaultSessionTicks = stepStopwatch.Ticks;
                Statistics = new PostProgrammingStepStatistics(stopwatch.Ticks, resets, awakenings, defaultSessionTicks);
            }));
        }

        private ITask Shielded<T>(T task) where T : ITask
        {
            lock (Lock)
            {
                shielded.Add(task);
            }

            return new Shield<T>(task);
        }

        /// <summary>
        /// A provider that always gives the same application layer and tester address.
        /// </summary>
        private sealed class FixedApplicationLayerProvider : IApplicationLayerProvider
        {
            public FixedApplicationLayerProvider(IDiagnosticServices applicationLayer, ushort testerAddress)
            {
                ApplicationLayer = applicationLayer;
                TesterAddress = testerAddress;
            }

            public IDiagnosticServices ApplicationLayer { get; }

            public ushort TesterAddress { get; }
        }
    }
}
