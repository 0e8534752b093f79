/*
 * Runs one on-vehicle test (a routine) in the node set on the command, through the test run task:
 * extended session, security access when the test's binding asks for it, start routine and, for
 * an asynchronous test, the polling of its results until it ends or Stop is called. The progress
 * reports carry the intermediate data of an asynchronous start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.OnVehicleTestRun;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.ApciPlus.Communication;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Tasks;

namespace Torronix.ApciPlus.Tea2Plus.Commands.OnVehicleTestRequest
{
    /// <summary>
    /// Run builds one task per call. Stop reaches that task through runningTask, and GetProgress
    /// reads the last progress and result, all shared with other threads under sync.
    /// </summary>
    public class Tea2PlusOnVehicleTestRun : IOnVehicleTestRun
    {
        private readonly CommandThread thread = new CommandThread("Tea2Plus on-vehicle test run");
        /// <summary>
        /// Guards runningTask, lastProgress and lastResult, which the run thread writes while Stop,
        /// CancelAsync and GetProgress read them from other threads.
        /// </summary>
        private readonly object sync = new object();
        private INode node;
        private OnVehicleTestRunTask runningTask;
        private TestRunProgressChangedArgs lastProgress;
        private TestRunAsyncCompletedArgs lastResult;

        public Tea2PlusOnVehicleTestRun()
        {
            Priority = CommandThread.LowestPriority;
        }

        public int Priority { get; set; }

        public IConnection Connection { get; set; }

        public IList<IDataSource> DataSources { get; } = new List<IDataSource>();

        public IOnVehicleTestDefinition Test { get; set; }

        public IFingerprint Fingerprint { get; set; }

        public event TestRunAsyncCompletedEvent AsyncOpCompleted;

        public event TestRunProgressChangedEvent ProgressChanged;

        public void SetNode(INode node)
        {
            this.node = node;
        }

        public IOnVehicleTestRunResults Execute()
        {
            return Run(null);
        }

        public void ExecuteAsync(object userState)
        {
            thread.Start(() => Run(userState),
                         (results, error, cancelled) =>
                         {
                             var args = new TestRunAsyncCompletedArgs(results, error, cancelled, userState);
                             lock (sync)
                             {
                                 // The result is stored before the event fires, so GetProgress
                                 // called from a handler already sees it.
                                 lastResult = args;
                             }

                             AsyncOpCompleted?.Invoke(this, args);
                         });
        }

        public void Stop()
        {
            lock (sync)
            {
                // Does nothing when no task is running, whether before Run sets it or after the
                // finally clears it.
                runningTask?.Stop();
            }
        }

        public void CancelAsync()
        {
            thread.Cancel();
            // Besides setting the thread's cancel flag, this stops the running task directly, so a
            // polling test ends too.
            Stop();
        }

        public ITestRunProgress GetProgress()
        {
            lock (sync)
            {
                // Both values are read under one lock, so the snapshot is consistent.
                return new TestRunProgress(lastProgress, lastResult);
            }
        }

        private IOnVehicleTestRunResults Run(object userState)
        {
            IConnection connection = CommandTasks.Require(Connection, this);
            var test = Test as Tea2PlusOnVehicleTest ?? throw new InvalidOperationException("The on-vehicle test run has no Tea2Plus test.");
            var tea2PlusNode = node as Tea2PlusNode ?? throw new InvalidOperationException("The on-vehicle test run has no Tea2Plus node.");
            // Only the first ISecuritySource is passed. A fingerprint that is not a Fingerprint is
            // passed as null.
            var task = new OnVehicleTestRunTask(CommandTasks.GetAppLayer(connection), CommandTasks.GetTesterAddress(connection), tea2PlusNode, test,
                                                DataSources.OfType<ISecuritySource>().FirstOrDefault(), Priority, Fingerprint as Fingerprint);
            lock (sync)
            {
                runningTask = task;
                // lastResult is cleared so the previous run's result does not show. lastProgress
                // is not cleared and keeps the previous run's value until the first report.
                lastResult = null;
            }

            try
            {
                // Starting at -1 lets the first report through, even one at 0 percent.
                int lastBasisPoints = -1;
                CommandTasks.Run(task, (percentage, items) =>
                {
                    // The percentage is turned into basis points, so 42 percent becomes 4200.
                    int basisPoints = percentage * 100;
                    var asyncStartResult = items as AsyncStartResult;
                    // A repeated percentage without intermediate data is dropped. A report that
                    // carries an AsyncStartResult always passes, even at the same percentage.
                    if (asyncStartResult == null && basisPoints == lastBasisPoints)
                    {
                        return;
                    }

                    lastBasisPoints = basisPoints;
                    var args = new TestRunProgressChangedArgs(basisPoints, userState, asyncStartResult);
                    lock (sync)
                    {
                        lastProgress = args;
                    }

                    ProgressChanged?.Invoke(this, args);
                });
                return task.GetResult();
            }
            finally
            {
                lock (sync)
                {
                    // runningTask is cleared under the lock before Dispose, so Stop can never call
                    // into a disposed task.
                    runningTask = null;
                }

                task.Dispose();
            }
        }
    }
}
