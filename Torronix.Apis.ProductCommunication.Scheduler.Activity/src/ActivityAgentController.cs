/*
 * Queues activity agents and runs them a limited number at a time, starting the next waiting agent
 * whenever a running one completes or errors. EnqueueForExecution adds to the waiting collection
 * and starts work only while activated, and Activate sets the flag and starts work.
 * StartAgentExecution checks the activation flag, the concurrency limit and the queue under
 * executionLock before moving one agent from waiting to executing. When an agent ends with nothing
 * left waiting, the controller deactivates itself, so a caller enqueuing later must call Activate
 * again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

    internal sealed class ActivityAgentController : IActivityAgentController
    {
        private ExecutionOption executionOption;
        private bool isActivated;
        private readonly ILog log;
        /// <summary>
        /// Both collections use BlockingCollection's default queue ordering, so agents are taken
        /// first in, first out.
        /// </summary>
        private readonly BlockingCollection<IActivityAgent> agentsWaitingForExecution = new BlockingCollection<IActivityAgent>();
        private readonly BlockingCollection<IActivityAgent> executingAgents = new BlockingCollection<IActivityAgent>();
        /// <summary>
        /// Upper bound on executingAgents; the default of 1 runs agents strictly one after another.
        /// </summary>
        private readonly byte numberOfConcurrentAgentsPerChannel;
        private readonly object executionLock = new object();

        public bool IsActivated => this.isActivated;

        public ActivityAgentController(ILog log, bool creationStateInActivatedMode = false, byte numberOfConcurrentAgentsPerChannel = 1)
        {
            this.log = log;
            this.isActivated = creationStateInActivatedMode;
            this.numberOfConcurrentAgentsPerChannel = numberOfConcurrentAgentsPerChannel;
        }

        public void EnqueueForExecution(IActivityAgent activityAgent)
        {
            if (!this.agentsWaitingForExecution.TryAdd(activityAgent, TimeSpan.FromSeconds(1)))
            {
                throw new OperationCanceledException($"{this.GetType().FullName}.{nameof(this.EnqueueForExecution)} - Failed to add activityAgent 'Identifier: {activityAgent.Metadata.Identifier} to waiting for execution queue. Operation has timed out!");
            }

            this.ReorderWaitingForExecutionAgentsBasedOnExecutionOption();
            // While deactivated, the agent only waits in the queue until Activate is called.
            if (!this.isActivated)
            {
                return;
            }

            this.StartAgentExecution();
        }

        public void Activate()
        {
            if (this.isActivated)
            {
                return;
            }
            this.isActivated = true;
            this.StartAgentExecution();
        }

        private void StartAgentExecution()
        {
            lock (this.executionLock)
            {
                // Returning here leaves the agent queued; it is picked up later by
                // ExecuteOnCompleted or by Activate.
                if (!this.isActivated || this.executingAgents.Count >= this.numberOfConcurrentAgentsPerChannel || this.agentsWaitingForExecution.Count == 0)
                {
                    return;
                }
                // Only one agent is started per call; further free slots are filled by later
                // enqueues or as agents finish.
                this.ProcessNextAgentActivity();
            }
        }

        private void ProcessNextAgentActivity()
        {
            if (!this.agentsWaitingForExecution.TryTake(out var activityAgent, TimeSpan.FromSeconds(1)))
            {
                throw new OperationCanceledException($"{this.GetType().FullName}.{nameof(this.StartAgentExecution)} - Could not remove Activity agent form agents waiting for execution collection! Number of available agents in waiting queue: {this.agentsWaitingForExecution.Count}");
            }

            this.executingAgents.TryAdd(activityAgent, TimeSpan.FromSeconds(1));

            // Responses are ignored here; errors and completion both free the slot, so a failed
            // agent does not hold up the queue.
            activityAgent.Subscribe((IResponse x) =>
            {
            }, error => this.ExecuteOnCompleted(), this.ExecuteOnCompleted);
            activityAgent.ExecuteAsync();
        }

        private void ExecuteOnCompleted()
        {
            // Removes the oldest executing entry, which with a single slot is the agent that just
            // finished.
            if (!this.executingAgents.TryTake(out var completedActivityAgent, TimeSpan.FromSeconds(1)))
            {
                throw new OperationCanceledException($"{GetType().FullName}.{nameof(StartAgentExecution)} - Could not remove completed Activity agent Identifier: {completedActivityAgent?.Metadata.Identifier} from executing collection! Number of available agents in executing queue: {this.executingAgents.Count}");
            }

            this.log.Debug($"Finished executing Id: {completedActivityAgent.Metadata.Identifier}");

            // Example: with one slot and agents A and B queued, A's completion removes A and
            // starts B; B's completion finds the queue empty and clears the activated flag.
            if (this.agentsWaitingForExecution.Any())
            {
                this.StartAgentExecution();
                return;
            }

            this.isActivated = false;
        }

        public void Cancel()
        {
            // Only stops new agents from starting; agents already executing keep running and
            // queued ones stay queued.
            this.isActivated = false;
        }

        public void CancelOnCorrelationID(Guid correlationId)
        {
            throw new NotImplementedException($"{GetType().FullName}.{nameof(this.CancelOnCorrelationID)} - Method has not been implemented yet!");
        }

        public int NumberOfExecutingAgents()
        {
            return this.executingAgents.Count;
        }

        public int NumberOfAgentsWaitingForExecution()
        {
            return this.agentsWaitingForExecution.Count;
        }

        /// <summary>
        /// [Unsupported]
        /// - Re-order the agents waiting for execution based on the execution option
        /// </summary>
        public void EnforceExecutionOption(ExecutionOption option)
        {
            // Setting the current option again does nothing.
            if (this.executionOption == option)
            {
                return;
            }

            this.executionOption = option;
            this.ReorderWaitingForExecutionAgentsBasedOnExecutionOption();
        }

        private void ReorderWaitingForExecutionAgentsBasedOnExecutionOption()
        {
        }
    }
}
