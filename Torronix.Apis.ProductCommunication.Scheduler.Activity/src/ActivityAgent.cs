/*
 * Runs a tree of adapter builders as parallel branches and merges their responses into one
 * observable stream. ExecuteAsync starts one task per child of the root. Each branch builds an
 * adapter from its node, forwards the adapter's results to the shared subject, and on adapter
 * completion walks down to the node's first child. The branchesRemaining counter and the
 * branchExceptions list, both guarded by lockObject, decide when the agent ends. Once every branch
 * has finished or failed, the subject completes, or it errors with a ParallelExecutionException
 * that holds each branch failure. ExecuteAsync resets that state, so it must run before any branch
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    using Torronix.Apis.Logging;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
    using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

    internal sealed class ActivityAgent : IActivityAgent
    {
        private readonly ILog log;
        /// <summary>
        /// Serializes subject calls and branch bookkeeping across the tasks that run branches
        /// concurrently.
        /// </summary>
        private readonly object lockObject = new object();

        public ISubject<IResponse> Subject { get; }

        private TreeNodeBase RootContextTree { get; }

        public ActivityAgentMetadata Metadata { get; set; }

        public int Priority { get; set; }

        public IObservable<IResponse> AgentObservable => this.Subject.AsObservable().OfType<IResponse>();

        /// <summary>
        /// Count of top-level branches not yet finished or failed; set in ExecuteAsync and
        /// decremented once per branch by OnCompletedAction or OnErrorAction.
        /// </summary>
        private int branchesRemaining;
        private List<Exception> branchExceptions;

        public ActivityAgent(TreeNodeBase rootContextTree, ILog log) : this(rootContextTree, log, new Subject<IResponse>())
        {
        }

        public ActivityAgent(TreeNodeBase rootContextTree, ILog log, ISubject<IResponse> subject)
        {
            rootContextTree.ArgumentNullExceptionOnNull(nameof(rootContextTree));
            subject.ArgumentNullExceptionOnNull(nameof(subject));

            this.RootContextTree = rootContextTree;
            this.log = log;
            // Metadata is null when the root context is not an ActivityAgentMetadata.
            this.Metadata = rootContextTree.Context as ActivityAgentMetadata;
            this.Subject = subject;
        }

        public void ExecuteAsync()
        {
            this.log.Trace("Entering");

            this.branchExceptions = new List<Exception>();
            // Example: a root with three children starts at 3; if one branch fails and two
            // complete, the count goes 3, 2, 1, 0 and the last call raises OnError carrying the
            // one recorded exception.
            this.branchesRemaining = RootContextTree.Children.Count();

            if (RootContextTree.IsRoot)
            {
                this.log.Debug($"Root has {RootContextTree?.Children?.Count()} children: [{string.Join(", ", RootContextTree.Children.Select(x => x.Context.GetType().Name))}].");
            }

            // With no children no branch will ever decrement the counter, so completion is
            // signalled here directly.
            if ( !RootContextTree.Children.Any())
            {
                this.Subject.OnCompleted();
            }

            foreach (var child in RootContextTree.Children)
            {
                // Each branch runs on the thread pool, so callbacks from different branches can
                // arrive concurrently.
                Task.Run(() => this.TraverseExecution(child));
            }

            this.log.Trace("Leaving");
        }

        private void TraverseExecution(TreeNodeBase executingNode)
        {
            this.log.Trace("Entering");

            IAdapter executer = null;

            // A failing Build counts as that branch's failure instead of escaping the task
            // unobserved.
            try
            {
                executer = this.GetNextAdapterNodeForExecution(executingNode);
            }
            catch (Exception ex)
            {
                this.log.Error($"Error while creating an adapter: {ex}");
                this.OnErrorAction(ex);
                return;
            }

            // A node whose context is not buildable gives no adapter, so the branch does not
            // continue and is counted as finished.
            if (executer == null)
            {
                this.OnCompletedAction();
            }
            else
            {
                // A node's children run only after its adapter completes, and only the first child
                // is followed, so below the root each branch is a single chain.
                executer.Subscribe(
                    result =>
                    {
                        lock (this.lockObject)
                        {
                            // OnNext is serialized so the subject never receives overlapping calls
                            // from different branches.
                            this.Subject.OnNext(result);
                        }
                    },
                    (error => this.OnErrorAction(error)),
                    () =>
                    {
                        if (executingNode.Children.Any())
                        {
                            this.TraverseExecution(executingNode.Children.First());
                        }
                        else
                        {
                            this.OnCompletedAction();
                        }
                    });
            }

            // The subscription is in place before ExecuteAsync, so results produced as soon as
            // execution starts are observed.
            executer?.ExecuteAsync();
            this.log.Trace("Leaving");
        }

        private void OnCompletedAction()
        {
            lock (this.lockObject)
            {
                this.branchesRemaining--;
                if (this.branchesRemaining > 0)
                {
                    // More child nodes to execute, track will complete upon last node
                    return;
                }

                // A branch that failed earlier is reported here when the last branch to finish
                // completes normally.
                if (this.branchExceptions.Any())
                {
                    this.Subject.OnError(new ParallelExecutionException(branchExceptions));
                    return;
                }

                this.log.Trace("All tree nodes executed completely.");
                this.Subject.OnCompleted();
            }
        }

        private void OnErrorAction(Exception error)
        {
            lock (this.lockObject)
            {
                this.branchesRemaining--;
                branchExceptions.Add(error);
                // Only the call that brings the count to zero ends the stream; earlier failures
                // are just recorded.
                if (this.branchesRemaining == 0)
                {
                    this.Subject.OnError(new ParallelExecutionException(this.branchExceptions));
                }
            }
        }

        private IAdapter GetNextAdapterNodeForExecution(TreeNodeBase executingNode)
        {
            IAdapter executer = null;

            if (executingNode.Context is IBuildable<IAdapter> adapterBuilder)
            {
                executer = adapterBuilder.Build();
            }

            return executer;
        }

        public IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return this.Subject.Subscribe(observer);
        }
    }
}
