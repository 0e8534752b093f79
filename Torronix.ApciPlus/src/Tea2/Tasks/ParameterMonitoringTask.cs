/*
 * Watches live PID and PPID values of one control unit as a repeating chain of tasks inside a
 * sequential task set. A first step registers the unit's Mid and parameters in the shared
 * MonitoredMids registry and starts monitoring. Each round then reads the monitored values, turns
 * changed ones into timestamped samples in the parameter histories and queues them for
 * PopProgressItems. Values whose device time did not move, or that got no reply, are re-requested
 * and checked again after a short wait, in parallel with the interval sleeper. After each round
 * its tasks are replaced by a fresh check, until Stop ends the loop.
 */
namespace Torronix.ApciPlus.Tea2.Tasks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Architecture;
    using Architecture.Commands;
    using Architecture.Commands.ParameterMonitoring;
    using Architecture.Entities;
    using Architecture.Tasks;
    using Architecture.ValueRecord;
    using ApciWrapper;
    using static ApciWrapper.ApciDef;
    using Progress = Architecture.Tasks.Progress;
    using Communication;
    using Entities;
    using Error;
    using Logging;

    class ParameterMonitoringTask : SequentialTaskSet
    {
        /// <summary>
        /// Set only by a Stop that is not a cancel; once true, State reports Completed whatever the
        /// child tasks are doing.
        /// </summary>
        bool isStopOrdered;
        static readonly DoubleLog log = new DoubleLog(typeof(ParameterMonitoringTask)); 
        readonly IList<ParameterHistory> histories;
        readonly bool isRequestSynchronizationOn;
        readonly Tea2Node node;
        readonly int priority;
        readonly IApciService service;
        readonly ulong monitoringInterval_µS;
        /// <summary>
        /// Guards the start in InitiateMonitoringNoLog against Stop, so a start that runs after
        /// Stop does nothing.
        /// </summary>
        readonly object syncObject = new object();
        CheckMonitoredDataTask checkMonitoredDataTask;
        List<Tea2Parameter> parameters;
        Cliff<CheckMonitoredDataTask> cmdtCliff;
        Sleeper sleeper;
        Cliff sleeperCliff;
        /// <summary>
        /// Samples that changed since the last PopProgressItems, at most one per parameter; handed
        /// out and emptied there.
        /// </summary>
        Dictionary<IParameter, MonitorSample> progressItems = new Dictionary<IParameter, MonitorSample>();
        ComProps comProps;
        /// <summary>
        /// Shared by all instances; it starts a minute in the past so the first request is never
        /// delayed.
        /// </summary>
        static DateTime lastSentRequestTime = DateTime.Now.AddMinutes(-1);
        static readonly object RequestsSyncLock = new object();
        /// <summary>
        /// Last device time seen per parameter id; an equal time on the next read means the unit
        /// did not refresh the value.
        /// </summary>
        Dictionary<Tea2ParameterId, long> lastReceived = new Dictionary<Tea2ParameterId, long>();
        /// <summary>
        /// Tasks added for the current round; the next ResetCheckMonitoreDataTask removes all of
        /// them.
        /// </summary>
        List<ITask> currentIteration = new List<ITask>();
        /// <summary>
        /// Time this task started monitoring; sample times are measured from it.
        /// </summary>
        DateTime startTime;
        /// <summary>
        /// The retry branch, added outside currentIteration; the retry handler moves it into
        /// currentIteration so the next reset removes it.
        /// </summary>
        ITask parallelDirtyTask;
        bool isStopped;

        internal ParameterMonitoringTask(IList<ParameterHistory> histories, INode node, ulong monitoringInterval, bool isRequestSynchronizationOn, int priority, IApciService service, Connection connection)
            : base(priority)
        {
            this.histories = histories;
            this.isRequestSynchronizationOn = isRequestSynchronizationOn;
            this.node = (Tea2Node)node;
            this.priority = priority;
            this.service = service;
            // The caller passes milliseconds and the sleepers take this value, so an interval of
            // 500 becomes 500000.
            this.monitoringInterval_µS = monitoringInterval * 1000;
            // Wait before the retry check, in the same unit as monitoringInterval_µS; the internal
            // setter can change it.
            this.DirtySleeperPeriod = 100000;
            this.parameters = histories.Select(p => (Tea2Parameter)p.Parameter).ToList();
            SaeJ1587Settings saeJ1587Settings = connection.Settings.CommunicationSettings as SaeJ1587Settings;
            // J1587 timing comes from the connection when it uses SaeJ1587Settings, otherwise from
            // the default timing.
            this.comProps = (saeJ1587Settings != null ? saeJ1587Settings.TimingSettings.comProps : SaeJ1587Timing.Default.comProps);
            // The start cliff is added first, so monitoring has been started before the first
            // check reads values.
            Add(new Cliff(this, () => this.InitiateMonitoring()));
            this.ResetCheckMonitoreDataTask();
            this.ProgressTracker = new BinaryProgressTracker();
        }

        public IApciService Service {
            get { return this.service; }
        }

        public ComProps ComProps
        {
            get { return this.comProps; }
        }

        public Tea2Node Node {
            get { return this.node; }
        }

        /// <summary>
        /// Tasks added here are removed again at the end of the round; tasks added with plain Add
        /// are not.
        /// </summary>
        void AddIterationTask(ITask task)
        {
            Add(task);
            this.currentIteration.Add(task);
        }

        IEnumerable<ITask> ResetIteration()
        {
            var tasks = this.currentIteration;
            this.currentIteration = new List<ITask>();
            return tasks;
        }

        void RemoveTasks(IEnumerable<ITask> tasks)
        {
            this.Remove(tasks);

        }

        /// <summary>
        /// Ends one round and begins the next: it takes the finished round's tasks, appends a new
        /// check of all parameters with a cliff that handles its result, and only then removes the
        /// old tasks. It runs from the sleeper cliff, which is itself among the tasks removed.
        /// </summary>
        void ResetCheckMonitoreDataTask()
        {
            var tasksToRemove = this.ResetIteration();
            this.checkMonitoredDataTask = new CheckMonitoredDataTask(this, parameters);
            this.cmdtCliff = new Cliff<CheckMonitoredDataTask>(this.checkMonitoredDataTask, this.HandleCheckMonitoredDataTask);
            this.AddIterationTask(this.checkMonitoredDataTask);
            this.AddIterationTask(this.cmdtCliff);
            this.RemoveTasks(tasksToRemove);
        }

        /// <summary>
        /// Logs any failure of the handler and rethrows it, so the task set still sees the
        /// exception.
        /// </summary>
        void HandleCheckMonitoredDataTask(CheckMonitoredDataTask task)
        {
            try
            {
                this.HandleCheckMonitoredDataTaskNoLog(task);
            }
            catch (Exception ex)
            {
                log.Both.Error(ex);
                throw;
            }
        }

        void HandleCheckMonitoredDataTaskNoLog(CheckMonitoredDataTask task)
        {
            CheckMonitoredDataResult checkMonitoredDataResult = task.GetResult();
            List<Tea2Parameter> templeteParameters = new List<Tea2Parameter>();
            MonitoredMids monitoredMids = MonitoredMids.Instance;

            if (checkMonitoredDataResult != null && checkMonitoredDataResult.Results.Count > 0)
            {
                foreach (KeyValuePair<Tea2Parameter, MonitoredValueAndTime> param in checkMonitoredDataResult.Results)
                {
                    // The history is matched by parameter code and by binding kind, so a PID and a
                    // PPID that share a code keep separate histories.
                    ParameterHistory ph =
                        histories.SingleOrDefault(p => ((Tea2Parameter)p.Parameter).Id.Code.Equals(param.Key.Id.Code) &&
                        (((Tea2Parameter)p.Parameter).ParameterBinding.PidStruct != null && param.Key.ParameterBinding.PidStruct != null || ((Tea2Parameter)p.Parameter).ParameterBinding.PpidStruct != null && param.Key.ParameterBinding.PpidStruct != null));
                    // A device time equal to the last one means the value was not refreshed: it is
                    // re-requested now and checked again in the retry branch below.
                    if (lastReceived.ContainsKey(param.Key.Id))
                    {
                        if (lastReceived[param.Key.Id] == param.Value.Time)
                        {
                            this.SendRequest(param.Key.ParameterBinding);
                            templeteParameters.Add(param.Key);
                        }
                        else if (ph.AddSample(param.Value.ValueRecord, Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)param.Value.Time))
                        {
                            progressItems.Add(ph.Parameter, ph.LatestChange);
                        }
                    }

                    // The first reading of an id is always offered as a sample and sets the
                    // baseline time for later comparisons.
                    if (!lastReceived.ContainsKey(param.Key.Id))
                    {
                        // Sample time in ms is the gap between the Mid's latest start and this
                        // task's start plus the device time; e.g. a restart by another task 2000
                        // ms after this one began and a device time of 300 give 2300. AddSample
                        // returning true means a new sample to report.
                        if (ph.AddSample(param.Value.ValueRecord, Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)param.Value.Time))
                        {
                            progressItems.Add(ph.Parameter, ph.LatestChange);
                        }
                        lastReceived.Add(param.Key.Id, param.Value.Time);
                    }
                    else
                    {
                        lastReceived[param.Key.Id] = param.Value.Time;
                    }

                }
            }

            // Monitoring errors become samples as well; their time seeds lastReceived only when
            // the id has no entry yet.
            if (checkMonitoredDataResult != null && checkMonitoredDataResult.Errors.Count > 0)
            {
                foreach (ParameterMonitoringException parameterException in checkMonitoredDataResult.Errors)
                {
                    ParameterHistory ph =
                        histories.SingleOrDefault(p => ((Tea2Parameter)p.Parameter).Id.Code.Equals(((Tea2Parameter)parameterException.Parameter).Id.Code) &&
                        (((Tea2Parameter)p.Parameter).ParameterBinding.PidStruct != null && ((Tea2Parameter)parameterException.Parameter).ParameterBinding.PidStruct != null || ((Tea2Parameter)p.Parameter).ParameterBinding.PpidStruct != null && ((Tea2Parameter)parameterException.Parameter).ParameterBinding.PpidStruct != null));
                    if (!lastReceived.ContainsKey(((Tea2Parameter)ph.Parameter).Id))
                    {
                        lastReceived.Add(((Tea2Parameter)ph.Parameter).Id, parameterException.Time);
                    }
                    if (ph.AddSample(parameterException, Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)parameterException.Time))
                    {
                        progressItems.Add(ph.Parameter, ph.LatestChange);
                    }
                }
            }

            // Parameters found in neither results nor errors got no reply this round and are
            // retried too.
            if (checkMonitoredDataResult != null)
            {
                foreach (Tea2Parameter p in histories.Select(h => h.Parameter))
                {
                    if (!checkMonitoredDataResult.Results.ContainsKey(p)
                        && !checkMonitoredDataResult.Errors.Select(e => e.Parameter).Contains(p))
                        {
                            templeteParameters.Add(p);
                        }
                }

            }
           
            // Retry round: the interval sleeper runs in parallel with a short sleep followed by a
            // check of only the retried parameters, and when both end the sleeper cliff starts the
            // next round. The whole set is added with Add and kept in parallelDirtyTask, so it
            // joins currentIteration only after the retry check has been handled.
            if (templeteParameters.Count > 0)
            {
                //// dirty workaround
                List<Tea2Parameter> tmpParametersToAdd = templeteParameters.Select(p => p).ToList();
                templeteParameters.Clear();
                ParallelTaskSet parallelTaskSet = new ParallelTaskSet(this.priority);
                SequentialTaskSet checkMonitoredDataSTS = new SequentialTaskSet(this.priority);
                SequentialTaskSet dataTaskSTS = new SequentialTaskSet(this.priority);
                Sleeper shorterSleeper = new Sleeper(this.DirtySleeperPeriod, this.priority);                
                CheckMonitoredDataTask dirtyCheckMonitoredDataTask = new CheckMonitoredDataTask(this, tmpParametersToAdd);
                Cliff<CheckMonitoredDataTask> dirtyCmdtCliff = new Cliff<CheckMonitoredDataTask>(dirtyCheckMonitoredDataTask, this.HandleCheckMonitoredDirtyDataTask);
                dataTaskSTS.Add(shorterSleeper);
                dataTaskSTS.Add(dirtyCheckMonitoredDataTask);
                dataTaskSTS.Add(dirtyCmdtCliff);
                this.sleeper = new Sleeper(this.monitoringInterval_µS, this.priority);
                this.sleeperCliff = new Cliff(this, this.ResetCheckMonitoreDataTask);
                parallelTaskSet.Add(this.sleeper);
                parallelTaskSet.Add(dataTaskSTS);
                checkMonitoredDataSTS.Add(parallelTaskSet);
                checkMonitoredDataSTS.Add(this.sleeperCliff);
                this.Add(checkMonitoredDataSTS);
                parallelDirtyTask = checkMonitoredDataSTS;
            }
            else
            {
                // Nothing to retry: wait the interval, then the cliff starts the next round.
                this.sleeper = new Sleeper(this.monitoringInterval_µS, this.priority);
                this.sleeperCliff = new Cliff(this, this.ResetCheckMonitoreDataTask);
                this.AddIterationTask(this.sleeper);
                this.AddIterationTask(this.sleeperCliff);
            }
        }

        /// <summary>
        /// Waits out the minimum gap between requests, then asks the unit for one value. Any
        /// exception from the service is swallowed, so a failed request shows up only as an
        /// unchanged time or a missing reply on the next check.
        /// </summary>
        public void SendRequest(ParameterBinding binding)
        {
            DelayRequestIfNeeded();

            try
            {
                if (this.isRequestSynchronizationOn)
                {
                    this.SendRequestWithSynchronization(binding);
                }
                else
                {
                    this.SendRequestWithoutSynchronization(binding);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Spaces requests from all instances by at least
        /// ParameterMonitoring.MinimumTimeBetweenRequests ms: with a last request 20 ms ago and a
        /// minimum of 50, it sleeps 30 ms. The sleep runs inside the lock, so concurrent callers
        /// queue and each is spaced from the one before.
        /// </summary>
        static void DelayRequestIfNeeded()
        {
            lock (RequestsSyncLock)
            {
                var diff = DateTime.Now - lastSentRequestTime;
                var diffInMS = diff.TotalMilliseconds;

                if (diffInMS < ParameterMonitoring.MinimumTimeBetweenRequests)
                {
                    Thread.Sleep((int)(ParameterMonitoring.MinimumTimeBetweenRequests - diffInMS));
                }

                lastSentRequestTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Reads the value through the service read calls; the PID binding wins when both are set,
        /// and bFormat 1 selects the string read, any other value the numeric read. With neither
        /// binding nothing is sent.
        /// </summary>
        void SendRequestWithSynchronization(ParameterBinding binding)
        {
            if (binding.PidStruct != null)
            {
                if (binding.PidStruct.bFormat == 1)
                {
                    this.service.ReadStringPid(this.node.Mid, binding.PidStruct, comProps, 0);
                }
                else
                {
                    this.service.ReadNumericPid(this.node.Mid, binding.PidStruct, comProps, 0);
                }
            }
            else if (binding.PpidStruct != null)
            {
                if (binding.PpidStruct.bFormat == 1)
                {
                    this.service.ReadStringPpid(this.node.Mid, binding.PpidStruct, comProps);
                }
                else
                {
                    this.service.ReadNumericPpid(this.node.Mid, binding.PpidStruct, comProps);
                }
            }
        }

        /// <summary>
        /// Only sends the request by number; the answer arrives through monitoring and is picked up
        /// by the next check. comProps goes by ref, so the service can write back into the field.
        /// </summary>
        void SendRequestWithoutSynchronization(ParameterBinding binding)
        {
            if (binding.PidStruct != null)
            {
                this.service.SendRequestForPid(this.node.Mid, binding.PidStruct.sPIDNumber, ref comProps);
            }
            else if (binding.PpidStruct != null)
            {
                this.service.SendRequestForPpid(this.node.Mid, binding.PpidStruct.sPPIDNumber, ref comProps);
            }
        }

        /// <summary>
        /// Passed to the short Sleeper of the retry round, in the same unit as the interval; 100000
        /// unless changed.
        /// </summary>
        internal ulong DirtySleeperPeriod 
        { 
            get;
            set; 
        }

        void HandleCheckMonitoredDirtyDataTask(CheckMonitoredDataTask task)
        {
            try
            {
                this.HandleCheckMonitoredDirtyDataTaskNoLog(task);
            }
            catch (Exception ex)
            {
                log.Both.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Handles the retry check: a value whose device time moved is sampled as usual, while one
        /// still at the old time after the re-request gets a NoResponseFromMonitorException sample.
        /// </summary>
        void HandleCheckMonitoredDirtyDataTaskNoLog(CheckMonitoredDataTask task)
        {
            CheckMonitoredDataResult checkMonitoredDataResult = task.GetResult();
            MonitoredMids monitoredMids = MonitoredMids.Instance;

            if (checkMonitoredDataResult != null && checkMonitoredDataResult.Results.Count > 0)
            {
                foreach (KeyValuePair<Tea2Parameter, MonitoredValueAndTime> param in checkMonitoredDataResult.Results)
                {
                    ParameterHistory ph = histories.SingleOrDefault(p => ((Tea2Parameter)p.Parameter).Id.Code.Equals(param.Key.Id.Code) &&
                        (((Tea2Parameter)p.Parameter).ParameterBinding.PidStruct != null && param.Key.ParameterBinding.PidStruct != null || ((Tea2Parameter)p.Parameter).ParameterBinding.PpidStruct != null && param.Key.ParameterBinding.PpidStruct != null));
                    // A missing entry or a changed time means the unit answered the re-request.
                    if (!lastReceived.ContainsKey(param.Key.Id) || (lastReceived[param.Key.Id] != param.Value.Time))
                    {
                        if (ph.AddSample(param.Value.ValueRecord, Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)param.Value.Time))
                        {
                            progressItems.Add(ph.Parameter, ph.LatestChange);
                        }
                        if (!lastReceived.ContainsKey(param.Key.Id))
                        {
                            lastReceived.Add(param.Key.Id, param.Value.Time);
                        }
                        else
                        {
                            lastReceived[param.Key.Id] = param.Value.Time;
                        }
                    }
                    else
                    {

                        string id;
                        // The exception names the PID number when the PID binding is set,
                        // otherwise the PPID number.
                        if (param.Key.ParameterBinding.PidStruct != null)
                        {
                            id = param.Key.ParameterBinding.PidStruct.sPIDNumber.ToString();
                        }
                        else
                        {
                            id = param.Key.ParameterBinding.PpidStruct.sPPIDNumber.ToString();
                        }

                        if (ph.AddSample(new NoResponseFromMonitorException(id), Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)param.Value.Time))
                        {
                            progressItems.Add(ph.Parameter, ph.LatestChange);
                        }
                    }

                }
            }

            // Errors are handled exactly as in the main round handler.
            if (checkMonitoredDataResult != null && checkMonitoredDataResult.Errors.Count > 0)
            {
                foreach (ParameterMonitoringException parameterException in checkMonitoredDataResult.Errors)
                {
                    ParameterHistory ph = histories.SingleOrDefault(p => ((Tea2Parameter)p.Parameter).Id.Code.Equals(((Tea2Parameter)parameterException.Parameter).Id.Code) &&
                        (((Tea2Parameter)p.Parameter).ParameterBinding.PidStruct != null && ((Tea2Parameter)parameterException.Parameter).ParameterBinding.PidStruct != null || ((Tea2Parameter)p.Parameter).ParameterBinding.PpidStruct != null && ((Tea2Parameter)parameterException.Parameter).ParameterBinding.PpidStruct != null));
                    if (!lastReceived.ContainsKey(((Tea2Parameter)ph.Parameter).Id))
                    {
                        lastReceived.Add(((Tea2Parameter)ph.Parameter).Id, parameterException.Time);
                    }
                    if (ph.AddSample(parameterException, Convert.ToUInt64(monitoredMids.GetMostRecentStartTime(node.Mid).Subtract(startTime).TotalMilliseconds) + (ulong)parameterException.Time))
                    {
                        progressItems.Add(ph.Parameter, ph.LatestChange);
                    }
                }
            }            

            // Hands the retry branch to currentIteration, so the next reset removes it with the
            // round's other tasks.
            if (this.parallelDirtyTask != null)
            {
                this.currentIteration.Add(this.parallelDirtyTask);
                this.parallelDirtyTask = null;
            }
        }

        void InitiateMonitoring()
        {
            try
            {
                this.InitiateMonitoringNoLog();
            }
            catch (Exception ex)
            {
                log.Both.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Does nothing once Stop has run. Registers this task's parameters for the Mid, then
        /// builds the start request from the parameters MonitoredMids lists for that Mid, split
        /// into PID and PPID numbers; a parameter with neither binding throws ArgumentException
        /// before monitoring starts.
        /// </summary>
        void InitiateMonitoringNoLog()
        {
            lock (syncObject)
            {
                if (isStopped)
                {
                    return;
                }

                List<short> pids = new List<short>();
                List<short> ppids = new List<short>();
                List<Tea2Parameter> tea2Parameters = new List<Tea2Parameter>();
                foreach (ParameterHistory ph in histories)
                {
                    tea2Parameters.Add((Tea2Parameter)ph.Parameter);
                }

                MonitoredMids monitoredMids = MonitoredMids.Instance;
                monitoredMids.AddMidToMonitor(node.Mid, tea2Parameters);
                foreach (Tea2Parameter parameter in monitoredMids.ParametersToMonitor(node.Mid))
                {
                    if (parameter.ParameterBinding.PidStruct != null)
                    {
                        pids.Add(parameter.ParameterBinding.PidStruct.sPIDNumber);
                    }
                    else if (parameter.ParameterBinding.PpidStruct != null)
                    {
                        ppids.Add(parameter.ParameterBinding.PpidStruct.sPPIDNumber);
                    }
                    else
                    {
                        throw new ArgumentException("Only Pid struct and Ppid struct allowed.");
                    }
                }

                // The start time is kept here and in the registry per Mid; sample times add the
                // gap between the two, so a later restart of the Mid keeps this task's timeline.
                startTime = DateTime.Now;
                monitoredMids.SetMostRecentStartTime(node.Mid, startTime);
                service.StartMonitoringEx(node.Mid, pids, ppids);
            }
        }

        public override object PopProgressItems()
        {
            try
            {
                return this.PopProgressItemsNoLog();
            }
            catch (Exception ex)
            {
                log.Both.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a copy of the pending samples and empties the pending set, so each change is
        /// reported once; gives null when nothing is pending.
        /// </summary>
        object PopProgressItemsNoLog()
        {
            if ((this.progressItems == null) || (this.progressItems.Count == 0))
            {
                return null;
            }
            Dictionary<IParameter, MonitorSample> result = new Dictionary<IParameter, MonitorSample>();
            foreach (KeyValuePair<IParameter, MonitorSample> changes in this.progressItems)
            {
                result.Add(changes.Key, changes.Value);
            }
            this.progressItems.Clear();
            return result;
        }

        public override Progress GetProgress()
        {
            return new Progress((int)this.GetProgressBasisPoints());
        }

        /// <summary>
        /// Unregisters this task's parameters under the same lock as the start, so a pending start
        /// no longer runs.
        /// </summary>
        public void Stop(bool isCancel)
        {
            lock (syncObject)
            {
                isStopped = true;
                MonitoredMids monitoredMids = MonitoredMids.Instance;
                monitoredMids.RemoveMidParameters(node.Mid, parameters);
                // Monitoring of the Mid stops only when the registry no longer holds it, so other
                // tasks on the same unit keep receiving values.
                if (!monitoredMids.Contains(node.Mid))
                {
                    service.StopMonitoring(node.Mid);
                }

                // A cancel leaves the state to the child tasks; a plain stop makes State report
                // Completed at once.
                if (!isCancel)
                {
                    this.isStopOrdered = true;
                }
            }
        }

        /// <summary>
        /// Failed rethrows the first recorded exception, Completed wraps the histories, and any
        /// other state gives null.
        /// </summary>
        public ParameterMonitoringResult GetResult()
        {
            if (State == TaskState.Failed)
            {
                Exception exception = GetFirstException();
                AssertNotNull(exception);
                throw exception;
            }

            if (State == TaskState.Completed)
            {
                return new ParameterMonitoringResult(histories);
            }

            return null;
        }

        public override TaskState State
        {
            get
            {
                if (isStopOrdered)
                {
                    return TaskState.Completed;
                }

                return EvaluateState();
            }
        }
    }

    /// <summary>
    /// Recorded for a parameter whose value stayed at the old device time after a re-request; the
    /// message carries its PID or PPID number.
    /// </summary>
    public class NoResponseFromMonitorException : Exception
    {
        internal NoResponseFromMonitorException(string id) : base("Parameter: " + id + " did not responde")
        {

        }
    }
}
