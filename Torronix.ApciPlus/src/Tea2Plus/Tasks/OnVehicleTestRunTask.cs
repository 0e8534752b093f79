/*
 * Drives one on-vehicle test as a chain of tasks run in the order they are added. The constructor
 * adds the extended session, an optional security unlock, the start routine, an optional security
 * leave, and a cliff whose callback decides what follows. An immediate routine simply returns to
 * the default session. An asynchronous routine gets a pause, a shielded results poll with its own
 * security enter and leave, and a second cliff; if Stop was ordered, that cliff adds a stop
 * routine and one last results request before the default session. Stop and the setup of the
 * result phase share syncObject, and GetResult validates the status records and builds the outcome
 * from the last routine task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torronix.ApciPlus.Architecture.Security;
using Torronix.ApciPlus.Checking;
using Torronix.ApciPlus.Communication.Iso14229.ApplicationLayer;
using Torronix.ApciPlus.Communication.Iso15765.ApplicationLayer;
using Torronix.ApciPlus.Error;
using Torronix.ApciPlus.Logging;
using Torronix.ApciPlus.Tea2Plus.Entities;
using Torronix.ApciPlus.Tea2Plus.Results;
using Torronix.ApciPlus.Tea2Plus.ValueRecord;
using Torronix.ApciPlus.Utilities;
using ArchEntities = Torronix.ApciPlus.Architecture.Entities;
using ArchResults = Torronix.ApciPlus.Architecture.Results;
using ArchTasks = Torronix.ApciPlus.Architecture.Tasks;
using ArchValueRecord = Torronix.ApciPlus.Architecture.ValueRecord;

namespace Torronix.ApciPlus.Tea2Plus.Tasks
{
    /// <summary>
    /// Steps are appended both here and later from the cliff callbacks while the set runs, so the
    /// order of the Add calls sets the order of the steps.
    /// </summary>
    class OnVehicleTestRunTask : ArchTasks.SequentialTaskSet
    {
        ushort sa;
        Tea2PlusOnVehicleTest test;
        ISecuritySource securitySource;

        readonly IDiagnosticServices appLayer;
        readonly Fingerprint fingerprint;
        /// <summary>
        /// Used twice: scaled by 1000 as the pause before polling, and unscaled as the poll
        /// interval of the results request.
        /// </summary>
        const int AsyncPollIntervalMs = 100;
        /// <summary>
        /// Guards isStopOrdered, requestResultsTask and asyncTimeoutMs between Stop and
        /// AddWaitForResultTasks.
        /// </summary>
        readonly object syncObject = new object();
        static readonly DoubleLog Log = new DoubleLog(typeof(OnVehicleTestRunTask));

        Tea2PlusNode node;
        RoutineControlTask requestResultsTask;
        bool isStopOrdered;
        /// <summary>
        /// Set once PopProgressItems has handed out the async start result, so later calls return
        /// null.
        /// </summary>
        bool isPopped;
        SecurityDataTask securityDataTask;
        RoutineControlTask startRoutineTask;
        /// <summary>
        /// Read only when the results request is created. int.MaxValue leaves polling unbounded by
        /// time, and a Stop that comes before creation drops it to 0.
        /// </summary>
        int asyncTimeoutMs = int.MaxValue;

        /// <summary>
        /// Signalled at the top of ContinueAfterStart, once the start response has been received.
        /// </summary>
        internal ManualResetEvent startRoutineComplete = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so ContinueAfterStart passes straight through unless other code resets
        /// it first.
        /// </summary>
        internal ManualResetEvent continueAfterStartRoutine = new ManualResetEvent(true);  // For canceling start phase of async test
        /// <summary>
        /// Signalled right after the shielded results request has been added inside the syncObject
        /// lock.
        /// </summary>
        internal ManualResetEvent requestRoutineResultsAdded = new ManualResetEvent(false);  // For canceling result request phase of async test

        public OnVehicleTestRunTask(IDiagnosticServices appLayer, ushort sa, Tea2PlusNode node, Tea2PlusOnVehicleTest test, ISecuritySource securitySource, int priority, Fingerprint fingerprint)
            : base(priority)
        {
            this.appLayer = appLayer;
            this.sa = sa;
            this.test = test;
            this.securitySource = securitySource;
            this.fingerprint = fingerprint;
            this.node = node;

            // The order matters: enter security must precede the start routine, leave security
            // must follow it, and the cliff comes last so that it receives the finished start
            // task.
            AddGotoExtendedSessionTask();

            if (IsSecured)
            {
                AddSecurityDataTask(securitySource);
                AddEnterSecurityTask();
            }

            // Kept because PopProgressItems, GetResult and the first cliff all read this task's
            // response.
            startRoutineTask = AddStartRoutineTask();

            if (IsSecured)
            {
                AddLeaveSecurityTask();
            }

            AddContinueAfterStartCliff();

            SetupProgress();
        }

        private void SetupProgress()
        {
            // Auto-stop tests follow a time-based tracker built from EstimatedTime scaled by 1000.
            // All other tests only report not done or done.
            if(IsAutoStop)
                ProgressTracker = new ArchTasks.TimeProgressTracker(test.Binding.EstimatedTime * 1000ul);
            else
                ProgressTracker = new ArchTasks.BinaryProgressTracker();
        }

        private RoutineControlTask AddRoutineTask(RoutineControlType routineControlType, byte[] inData)
        {
            var routine = CreateRoutineTask(routineControlType, inData);
            Add(routine);
            return routine;
        }

        private RoutineControlTask AddStartRoutineTask()
        {
            return AddRoutineTask(RoutineControlType.startRoutine, AlignInData());
        }

        private void AddRequestRoutineResultsTask()
        {
            AddRoutineTask(RoutineControlType.requestRoutineResults, null);
        }

        private void AddStopRoutineTask()
        {
            AddRoutineTask(RoutineControlType.stopRoutine, null);
        }

        private void AddContinueAfterStartCliff()
        {
            // ContinueAfterStart receives the start task from this cliff and appends the remaining
            // steps at run time.
            var cliff = new ArchTasks.Cliff<RoutineControlTask>(startRoutineTask, ContinueAfterStart);
            Add(cliff);
        }

        private void AddEnterSecurityTask()
        {
            CoordinatedSecurityControlTask securityTask = CreateSecurityTask(SecurityMode.Enter);
            // The bridge copies the data found by securityDataTask into the enter task, so
            // securityDataTask must already be assigned when this runs.
            var bridge = new ArchTasks.Bridge<SecurityDataTask, CoordinatedSecurityControlTask>(securityDataTask, securityTask, TransferSecurityData);
            Add(bridge);
            Add(securityTask);
        }

        private void AddLeaveSecurityTask()
        {
            CoordinatedSecurityControlTask securityTask = CreateSecurityTask(SecurityMode.Leave);
            Add(securityTask);
        }

        /// <summary>
        /// Security is used only when the binding asks for a non-zero access level and a security
        /// source was given. The constructor and AddWaitForResultTasks both rely on this, so the
        /// two phases always agree.
        /// </summary>
        bool IsSecured => AccessLevel != byte.MinValue && securitySource != null;

        private RoutineControlTask CreateRoutineTask(RoutineControlType routineControlType, byte[] inData)
        {
            return new RoutineControlTask(appLayer, sa, TA, TAType.Physical, routineControlType, test.Binding.Rid, inData, Priority);
        }

        private byte[] AlignInData()
        {
            // Stays null when the test has no input, so the start request carries no extra bytes.
            // Otherwise the input is switched to the binding's byte order before its bytes are
            // taken.
            byte[] dataArray = null;
            if (test.Input != null)
            {
                var dataLayout = new DataLayout(test.Binding.IsBigEndian);
                ((Tea2PlusValueRecord)test.Input).ChangeDataLayout(dataLayout);
                dataArray = ((Tea2PlusValueRecord)test.Input).GetData(out dataLayout);
            }

            return dataArray;
        }

        private void AddSecurityDataTask(ISecuritySource securitySource)
        {
            securityDataTask = new SecurityDataTask(securitySource, node, Priority);
            Add(securityDataTask);
        }

        byte AccessLevel => test.Binding.AccessLevel;

        private CoordinatedSecurityControlTask CreateSecurityTask(SecurityMode securityMode)
        {
            return new CoordinatedSecurityControlTask(null, appLayer, sa, TA, TAType.Physical, false, AccessLevel, securityMode, fingerprint, FingerprintDids, Priority);
        }

        private void AddSessionControlTask(SessionType sessionType)
        {
            var sessionControlTask = new CoordinatedSessionControlTask(appLayer, sa, TA, TAType.Physical, false, sessionType, Priority);
            Add(sessionControlTask);
        }

        private void AddGotoExtendedSessionTask()
        {
            AddSessionControlTask(SessionType.ExtendedDiagnosticSession);
        }

        private void AddGotoDefaultSessionTask()
        {
            AddSessionControlTask(SessionType.DefaultSession);
        }

        ushort TA => node.Id.PhysicalAddress;

        public override ArchTasks.Progress GetProgress()
        {
            return new ArchTasks.Progress((int)GetProgressBasisPoints(), true);
        }

        public override object PopProgressItems()
        {
            lock (Lock)
            {
                try
                {
                    // Acts only for async tests, only once, and only after the start routine has
                    // finished.
                    if (!isPopped && test.ExecutionType == ArchEntities.ExecutionType.Asynchronous && startRoutineTask != null && startRoutineTask.IsDone())
                    {
                        isPopped = true;  // Only items from the first response (startRoutine) are to be sent as intermediate results.

                        // The start response is checked against AsyncStartOutput, not Output,
                        // because it holds only the intermediate data.
                        ValidateRoutineStatusRecord(startRoutineTask, test.AsyncStartOutput);
                        Tea2PlusValueRecord asyncStartData = null;
                        if (test.AsyncStartOutput != null)
                        {
                            asyncStartData = (Tea2PlusValueRecord)test.AsyncStartOutput.Clone();
                            var dataLayout = new DataLayout(test.Binding.IsBigEndian);
                            byte[] data = startRoutineTask.OutData;
                            // An empty response leaves the clone's template values in place
                            // instead of overwriting them.
                            if (data.Length != 0)
                            {
                                asyncStartData.SetData(data, dataLayout);
                            }
                        }

                        // Byte 1 of the status record is read as the execution status, the same
                        // byte ValidateRoutineStatusRecord checks.
                        return new ArchEntities.AsyncStartResult(((ArchResults.TestExecutionStatus)startRoutineTask.RoutineStatusRecord[1]), asyncStartData);
                    }
                }
                catch
                {
                    // ignored
                }
            }
            // Reached when any condition fails, on every call after the first pop, or when
            // validation throws.
            return null;
        }

        private void TransferSecurityData(SecurityDataTask from, CoordinatedSecurityControlTask to)
        {
            to.SecurityData = GetSecurityData(from);
        }

        private ISecurityData GetSecurityData(SecurityDataTask task)
        {
            IDictionary<string, LevelSecurityData> result = task.GetResult();

            // Security data are looked up first by node.MswPartnumber and then by access level. A
            // missing entry at either step is fatal.
            if(!result.ContainsKey(node.MswPartnumber) || !result[node.MswPartnumber].Contains(AccessLevel))
            {
                throw Log.Both.Fatal(new SecurityDataMissingException(AccessOperation.OnVehicleTest, test.Binding.Rid, AccessLevel, node.MswPartnumber, node.Id));
            }
            return result[node.MswPartnumber][AccessLevel];
        }

        void AddFinalTasks()
        {
            AddGotoDefaultSessionTask();
        }

        void ContinueAfterStart(RoutineControlTask task)
        {
            // Signalling before waiting lets outside code see that the start has finished and, by
            // resetting continueAfterStartRoutine, hold the chain at this point.
            startRoutineComplete.Set();
            continueAfterStartRoutine.WaitOne();

            byte[] result = task.RoutineStatusRecord;
            ValidateStartResultLength(task, result);
            ValidateStartImplementationMethod(task);

            // A start that did not return Ok ends the run with no polling, only the return to the
            // default session.
            if (task.ExecutionStatus != ArchResults.TestExecutionStatus.Ok)
            {
                AddFinalTasks();
                return;
            }

            // Only the two async methods lead to polling. After ValidateStartImplementationMethod,
            // the other case is Immediate, which ends the run.
            if (task.ImplementationMethod == ArchResults.RoutineImplementationMethod.AsyncAutoStop || task.ImplementationMethod == ArchResults.RoutineImplementationMethod.AsyncManualStop)
            {
                AddWaitForResultTasks(task);
            }
            else
            {
                AddFinalTasks();
            }
        }

        private void AddWaitForResultTasks(RoutineControlTask task)
        {
            // Holding syncObject while the request is created means Stop either sees
            // requestResultsTask and stops its retries, or ran earlier and left asyncTimeoutMs at
            // 0 for it.
            AddSleeper();

            lock (syncObject)
            {
                if (IsSecured)
                {
                    AddEnterSecurityTask();
                }
                AddShieldedRequestRoutineResultTask(task);
                requestRoutineResultsAdded.Set();
                if (IsSecured)
                {
                    // This must run after requestResultsTask is assigned. It calls GetSecurityData
                    // again, so missing data throws here too.
                    EnableSecurityLeaveAndEnterForRequestRoutineResults();
                    AddLeaveSecurityTask();
                }

                AddContinueAutostopAfterRequestResults();
            }
        }

        private void AddSleeper()
        {
            Add(new ArchTasks.Sleeper(AsyncPollIntervalMs * 1000, Priority));  // Allow Security to Leave after Start.
        }

        void ValidateStartResultLength(RoutineControlTask task, byte[] result)
        {
            // Only a lower bound of 2 bytes is checked here. The exact length is checked later by
            // ValidateRoutineStatusRecord.
            if(result == null)
            {
                var rid = task.routineControlType;
                var did = test.Binding.Rid;
                throw Log.Both.Error(new RoutineStatusRecordNullException(rid, did));
            }
            if(result.Length < 2)
            {
                throw Log.Both.Error(new RoutineStatusRecordLengthException(task.routineControlType, test.Binding.Rid, 2, (ushort)result.Length));
            }
        }

        void AddContinueAutostopAfterRequestResults()
        {
            var cliff = new ArchTasks.Cliff<RoutineControlTask>(requestResultsTask, ContinueAutostopAfterRequestResults);
            Add(cliff);
        }

        void EnableSecurityLeaveAndEnterForRequestRoutineResults()
        {
            requestResultsTask.LeaveEnterSecurityAtBusyRepeatRequest(node, test.Binding.AccessLevel, GetSecurityData(securityDataTask), fingerprint);
        }

        private void AddShieldedRequestRoutineResultTask(RoutineControlTask task)
        {
            // Unlike CreateRoutineTask, this request takes a timeout and a poll interval. It
            // reuses the start task's addressing and shares this set's TimeMonitor.
            requestResultsTask = new RoutineControlTask(task.AppLayer, task.SA, task.TA, TAType.Physical, RoutineControlType.requestRoutineResults, test.Binding.Rid, null, asyncTimeoutMs, AsyncPollIntervalMs, Priority)
            {
                TimeMonitor = TimeMonitor
            };
            // The shield's predicate matches only a BusyRepeatRequest failure after Stop was
            // ordered, so any other failure of the poll still counts.
            var shield = new ArchTasks.Shield<RoutineControlTask>(requestResultsTask, IsStopOrderedAndIsBusyRepeatRequest);

            Add(shield);
        }

        static IEnumerable<DataIdentifier> FingerprintDids => new DataIdentifier[] { DataIdentifier.applicationDataFingerprint };

        private void ValidateStartImplementationMethod(RoutineControlTask task)
        {
            ArchResults.RoutineImplementationMethod expected;

            // For example, an async test with IsAutomaticStop false must report AsyncManualStop,
            // or the run fails with a mismatch exception.
            if (test.ExecutionType == ArchEntities.ExecutionType.Synchronous)
            {
                expected = ArchResults.RoutineImplementationMethod.Immediate;
            }
            else
            {
                expected = test.IsAutomaticStop ? ArchResults.RoutineImplementationMethod.AsyncAutoStop : ArchResults.RoutineImplementationMethod.AsyncManualStop;
            }

            if (expected != task.ImplementationMethod)
            {
                throw Log.Both.Error(new RoutineImplementationMethodMismatchException(task.routineControlType, test.Binding.Rid, expected, task.ImplementationMethod));
            }
        }

        bool IsStopOrderedAndIsBusyRepeatRequest(RoutineControlTask task)
        {
            var ex = task.Exception as Iso14229NegativeResponseException;

            // This is true only when Stop was ordered and the task failed with a BusyRepeatRequest
            // negative response.
            return isStopOrdered && ex != null && ex.Nrc == (byte)NegativeResponseCode.BusyRepeatRequest;
        }

        void ContinueAutostopAfterRequestResults(RoutineControlTask task)
        {
            // After a Stop, the routine is stopped and its results are requested once more, so the
            // last routine task in the set is that plain request. Without a Stop, the shielded
            // poll is the last one.
            if (isStopOrdered)
            {
                AddShieldedStopRoutineTask();
                AddRequestRoutineResultsTask();  // Get final results after Stop.
            }

            AddFinalTasks();
        }

        private void AddShieldedStopRoutineTask()
        {
            var rcTask = CreateRoutineTask(RoutineControlType.stopRoutine, null);
            rcTask.TimeMonitor = TimeMonitor;
            var shield = new ArchTasks.Shield<RoutineControlTask>(rcTask, IgnoreStopError);

            Add(shield);
        }

        static bool IgnoreStopError(RoutineControlTask task)
        {
            var ex = task.Exception as Iso14229NegativeResponseException;

            // Only a RequestSequenceError negative response to the stop request is matched.
            return ex != null && ex.Nrc == (byte)NegativeResponseCode.RequestSequenceError;
        }

        public void Stop()
        {
            lock (syncObject)
            {
                // Setting the flag under the lock pairs with AddWaitForResultTasks and
                // ContinueAutostopAfterRequestResults, which act on it.
                isStopOrdered = true;

                if (requestResultsTask != null)
                {
                    requestResultsTask.StopRetrying();
                }
                else
                {
                    // No request exists yet, so the one AddWaitForResultTasks creates later gets a
                    // zero timeout.
                    asyncTimeoutMs = 0;
                }
            }
        }

        private bool IsAutoStop => test.IsAutomaticStop;

        /// <summary>
        /// A failed run rethrows its first recorded exception. Any other unfinished state returns
        /// false, which makes GetResult return null.
        /// </summary>
        private bool ValidateTaskCompleted()
        {
            if (State == ArchTasks.TaskState.Failed)
            {
                Exception exception = GetFirstException();
                Check.NotNull.Assert(Log, exception, "Task failed but there is no exception.");
                throw exception;
            }

            if (State != ArchTasks.TaskState.Completed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The last plain or shielded routine task wins. A sync test yields the start task, an
        /// unstopped async test the polled request, and a stopped one the final plain request.
        /// </summary>
        private RoutineControlTask GetFinalRoutineControlTask()
        {
            RoutineControlTask lastRoutineControlTask = null;

            foreach (var task in Tasks)
            {
                if (task is RoutineControlTask)
                {
                    lastRoutineControlTask = (RoutineControlTask)task;
                }
                else if (task is ArchTasks.Shield<RoutineControlTask>)
                {
                    lastRoutineControlTask = ((ArchTasks.Shield<RoutineControlTask>)task).Shielded;
                }
            }

            return lastRoutineControlTask;
        }

        public OnVehicleTestRunResults GetResult()
        {
            if (!ValidateTaskCompleted())
            {
                return null;
            }

            ArchEntities.AsyncStartResult asyncStartResult = null;

            // For async tests, the start response is validated and reported alongside the final
            // result.
            if (test.ExecutionType == ArchEntities.ExecutionType.Asynchronous)
            {
                ValidateRoutineStatusRecord(startRoutineTask, test.AsyncStartOutput);
                Tea2PlusValueRecord asyncStartData = GetStartRoutineOutput();
                asyncStartResult = new ArchEntities.AsyncStartResult(startRoutineTask.ExecutionStatus, asyncStartData);
                // A non-Ok start ends the run without polling, so the result carries that status
                // and no output.
                if (startRoutineTask.ExecutionStatus != ArchResults.TestExecutionStatus.Ok)
                {
                    var result = new OnVehicleTestResult(test.Id, startRoutineTask.ExecutionStatus, null, asyncStartResult);
                    return new OnVehicleTestRunResults(new List<OnVehicleTestResult> { result });
                }
            }

            // For a sync test this is the start task itself, so its record is checked against
            // Output.
            RoutineControlTask finalTask = GetFinalRoutineControlTask();
            ValidateRoutineStatusRecord(finalTask, test.Output);
            var testResult = new OnVehicleTestResult(test.Id, finalTask.ExecutionStatus, GetOutput(finalTask), asyncStartResult);
            return new OnVehicleTestRunResults(new List<OnVehicleTestResult> { testResult });
        }

        private Tea2PlusValueRecord GetStartRoutineOutput()
        {
            Tea2PlusValueRecord asyncStartData = null;
            if (test.AsyncStartOutput != null)
            {
                asyncStartData = (Tea2PlusValueRecord)test.AsyncStartOutput.Clone();
                var dataLayout = new DataLayout(test.Binding.IsBigEndian);
                byte[] data = startRoutineTask.OutData;
                if (data.Length != 0)
                {
                    asyncStartData.SetData(data, dataLayout);
                }
            }
            return asyncStartData;
        }

        private Tea2PlusValueRecord GetOutput(RoutineControlTask finalTask)
        {
            if(test.Output != null)
            {
                Tea2PlusValueRecord outData = (Tea2PlusValueRecord)test.Output.Clone();
                var dataLayout = new DataLayout(test.Binding.IsBigEndian);
                byte[] data = finalTask.OutData;
                if (data.Length != 0)
                {
                    outData.SetData(data, dataLayout);
                }
                return outData;
            }

            return null;
        }

        private void ValidateRoutineStatusRecord(RoutineControlTask task, ArchValueRecord.IValueRecord output)
        {
            RoutineControlType rid = task.routineControlType;
            byte[] record = task.RoutineStatusRecord;
            ushort did = test.Binding.Rid;

            if (record == null)
            {
                throw Log.Both.Error(new RoutineStatusRecordNullException(rid, did));
            }

            // For example, with an output whose DataSize is 4 the record must be exactly 6 bytes;
            // with no output it must be exactly 2.
            ushort dataSize = (ushort)(output == null ? 0 : output.DataSize);
            if (record.Length != 2 + dataSize)
            {
                throw Log.Both.Error(new RoutineStatusRecordLengthException(rid, did, (ushort)(2 + dataSize), (ushort)record.Length));
            }

            if (record.Length < 2)
            {
                throw Log.Both.Error(new RoutineStatusRecordLengthException(rid, did, 2, (ushort)record.Length));
            }

            // Only byte 1 is checked against the test's list of valid execution statuses; byte 0
            // is not inspected here.
            byte executionStatus = record[1];
            if (!test.ValidExecutionStatusList.Contains(executionStatus))
            {
                throw Log.Both.Error(new RoutineExecutionStatusInvalidException(rid, did, executionStatus));
            }
        }
    }
}
