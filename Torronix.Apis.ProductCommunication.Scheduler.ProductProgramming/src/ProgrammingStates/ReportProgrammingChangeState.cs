/*
 * Reports the programming outcome through ProductServices.ReportProgrammingChanges and ends
 * according to StateData.ProgrammingStatus. Before reporting, it sets the flow to
 * ReconnectWithValidation and clears the cache. It emits progress 0 before the call and 100 after
 * it. The observable completes when ProgrammingStatus is true and otherwise fails with the
 * context's ExceptionOnCancel. GetNodesToReport decides which nodes are sent.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    using System;
    using System.Collections.Generic;
    using System.Reactive.Linq;
    using Activity.Exceptions;
    using Activity.Requests;
    using Activity.StateController;
    using Domain.Products;
    using Exceptions;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Common.Properties;
    using Logging;
    using OperationDefinitions;
    using IRequest = Activity.Requests.IRequest;
    using IResponse = Infrastructure.Messages.Interfaces.IResponse;

    /// <summary>
    /// State for reporting programming changes
    /// </summary>
    internal class ReportProgrammingChangeState : IState
    {
        private IProgrammingStateContext stateContext;
        
        public string Name => "ReportProgrammingChangeState";
        
        public IState NextState { get; }
        
        public bool IsRestorable()
        {
            return false;
        }

        /// <inheritdoc />
        public ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.ReportProgrammingChanges;
        }

        /// <inheritdoc />
        public IObservable<IResponse> Execute(IStateContext context)
        {
            return Observable.Create<IResponse>(
                async observer =>
                {
                    stateContext = context as IProgrammingStateContext;

                    if (stateContext == null)
                    {
                        observer.OnError(new Exception("IStateContext should be of type IProgrammingStateContext"));
                        return;
                    }

                    stateContext.Log.Trace($"[{LoggingRules.StateContext}] {Name}");
                    try
                    {
                        // Nodes are chosen before any progress is emitted, from the same
                        // ProgrammingStatus used below.
                        var nodes = GetNodesToReport();
                        observer.OnNext(new ProgressResponse(ProgrammingState.ReportProgrammingChanges, 0));

                        // The next flow state is set before the report call, so it is already
                        // ReconnectWithValidation if the report throws.
                        stateContext.SetState(ProgrammingFlowState.ReconnectWithValidation);

                        stateContext.ClearCache();

                        // An exception here is caught below, logged and passed to the observer
                        // unwrapped, after progress 0 but with no progress 100.
                        await stateContext.ProductServices.ReportProgrammingChanges(stateContext.StateData.GetProgrammingStatus(), stateContext.Product, nodes);

                        observer.OnNext(new ProgressResponse(ProgrammingState.ReportProgrammingChanges, 100));
                        // The outcome follows the programming status, not the report call: a
                        // successful report with status false still ends in an error.
                        if (stateContext.StateData.ProgrammingStatus)
                        {
                            stateContext.Log.Trace("Programming changes reported with status True.");
                            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} OK");

                            observer.OnCompleted();
                        }
                        else
                        {
                            stateContext.Log.Error($"Programming changes reported with status False. Error: [{stateContext.ExceptionOnCancel}]");
                            stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} NOK");

                            // Ends the observable with ExceptionOnCancel, the error stored on the
                            // context, rather than a new exception.
                            observer.OnError(stateContext.ExceptionOnCancel);
                        }
                    }
                    catch (Exception ex)
                    {
                        stateContext.Log.Error($"Unable to report programming changes to NAMS. {ex}");
                        observer.OnError(ex);
                    }
                });
        }

        private List<Node> GetNodesToReport()
        {
            // Nodes are reported only for a successful replace operation. A replace with status
            // true returns StateData.Nodes, while a failed replace or any other operation returns
            // an empty list.
            if (!(stateContext.StateData.OperationDefinitions is ReplaceOperationDefinition) || !stateContext.StateData.ProgrammingStatus)
            {
                return new List<Node>();
            }

            return stateContext.StateData.Nodes;
        }

        /// <inheritdoc />
        public void Unsubscribe()
        {
            // Nothing to unsubscribe to
        }
    }
}
