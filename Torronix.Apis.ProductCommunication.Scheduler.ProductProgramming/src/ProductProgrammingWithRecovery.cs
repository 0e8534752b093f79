/*
 * Runs a product programming sequence through a state controller and republishes its responses on
 * one observable, switching to a recovery run when the sequence fails and its state can be
 * restored. ExecuteAsync subscribes to the controller and starts it. OnNextActions marks the
 * responses that need a client decision, and Retry and Cancel act only after such a response. On a
 * restorable failure the first subscription is replaced by one on a new context limited to nodes
 * whose programming had started, and the client receives a RecoveryErrorResponse instead of an
 * error.
 */
using System;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.Nams.ReportProgrammingChanges;


namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    internal class ProductProgrammingWithRecovery : IProductProgramming
    {
        private readonly ISubject<IResponse> subject;
        private readonly IStateControllerFactory stateControllerFactory;
        /// <summary>
        /// Replaced together with programmingContext when recovery starts, so later Retry and
        /// Cancel calls drive the recovery run.
        /// </summary>
        private IStateController stateController;
        /// <summary>
        /// Set by OnNextActions on an ActionErrorResponse or KeyCyclingResponse and cleared by
        /// Retry or Cancel, so each client action answers exactly one such response.
        /// </summary>
        private bool isActionRequiredFromClient;
        private readonly ILog log;
        /// <summary>
        /// Holds the current controller subscription; the error handler disposes it before
        /// CreateNewSubscriptionForRecovery overwrites it.
        /// </summary>
        private IDisposable subscription = null;
        private IProgrammingStateContext programmingContext;

        internal ProductProgrammingWithRecovery(IProgrammingStateContext programmingContext, ILog log, IStateControllerFactory stateControllerFactory = null)
        {
            this.programmingContext = programmingContext;
            // With no factory given, a StateControllerFactory is used, which builds a new
            // StateController for each context.
            this.stateControllerFactory = stateControllerFactory ?? new StateControllerFactory();
            this.stateController = this.stateControllerFactory.CreateStateController(programmingContext);
            this.subject = new Subject<IResponse>();
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        /// <summary>
        /// AsObservable hides the subject, so consumers can observe responses but cannot push any
        /// into it.
        /// </summary>
        public IObservable<IResponse> Observable => this.subject.AsObservable();

        public void ExecuteAsync()
        {
            this.log.Trace("Entering");

            this.subscription = this.stateController.Observable.Subscribe(
               this.OnNextActions,
                x =>
                {
                    if (this.programmingContext.IsStateRestorable)
                    {
                        // Disposing first detaches the failed controller before the field is
                        // reassigned to the recovery subscription.
                        this.subscription?.Dispose();
                        this.CreateNewSubscriptionForRecovery();
                        // Emitted only after the recovery run has been started, and the client
                        // stream stays open instead of terminating.
                        this.subject.OnNext(new RecoveryErrorResponse(x));
                    }
                    else
                    {
                        // A failure on a context that cannot be restored ends the client stream
                        // with the original error.
                        this.subject.OnError(x);
                    }
                },
                () =>
                {
                    this.subject.OnCompleted();
                });

            this.stateController.Run();
            this.log.Trace("Leaving");
        }

        public void Retry()
        {
            this.log.Trace("Entering");

            if (!this.isActionRequiredFromClient)
            {
                this.log.Warn("isActionRequiredFromClient is false");
                return;
            }

            this.programmingContext.ReconnectRequired();
            this.programmingContext.SetLastStateToCurrentState();
            this.programmingContext.ChangeProgrammingErrorsToWarning();

            // The "Retry initialized" warning is added only when the context is not waiting for
            // key cycling, so a retry after a KeyCyclingResponse adds no such report.
            if (!this.programmingContext.IsWaitingForKeyCycling())
            {
                this.log.Warn("Retry initialized");
                this.programmingContext.AddProgrammingErrorReport(ProgrammingErrorSeverity.Warning, "Retry initialized");
            }

            // Cleared before Run, so a response raised during the new run can set it again.
            this.isActionRequiredFromClient = false;

            this.stateController.Run();
            this.log.Trace("Leaving");
        }

        public void Cancel()
        {
            this.log.Trace("Entering");

            if (!this.isActionRequiredFromClient)
            {
                this.log.Warn("isActionRequiredFromClient is false");
                return;
            }

            this.programmingContext.ReconnectRequired();

            // The "Recovery flow" warning is added only when the state is restorable and the
            // context is not already in restore mode.
            if (this.programmingContext.IsStateRestorable && !this.programmingContext.IsRestoreMode)
            {
                this.programmingContext.ChangeProgrammingErrorsToWarning();
                this.programmingContext.AddProgrammingErrorReport(ProgrammingErrorSeverity.Warning, "Recovery flow");
            }

            this.isActionRequiredFromClient = false;

            // The context is cancelled before Run, so the controller runs with the cancellation
            // already applied.
            this.programmingContext.Cancel();
            this.stateController.Run();
            this.log.Trace("Leaving");
        }

        private void OnNextActions(IResponse response)
        {
            if (response is ActionErrorResponse actionErrorResponse)
            {
                this.isActionRequiredFromClient = true;

                // A PermanentException, direct or inner, is cancelled at once; the flag is set
                // first because Cancel returns without acting while it is false, and this error
                // response is not forwarded to the client.
                if (actionErrorResponse.Error is PermanentException || actionErrorResponse.Error.InnerException is PermanentException)
                {
                    this.Cancel();
                    return;
                }
            }

            if (response is KeyCyclingResponse)
            {
                this.isActionRequiredFromClient = true;
            }

            this.subject.OnNext(response);
        }

        /// <summary>
        /// Builds a context that reuses the old services, product and identifier but programs only
        /// nodes listed in StartedProgrammedNodes; for example, nodes A, B and C with only A and C
        /// started give a recovery definition for A and C.
        /// </summary>
        private void CreateNewSubscriptionForRecovery()
        {
            this.programmingContext = new ProgrammingStateContext(
                this.log,
                this.programmingContext.Scheduler,
                this.programmingContext.StateData.PartnerId,
                this.programmingContext.ProductServices,
                this.programmingContext.FileDownloader,
                this.programmingContext.FileRepository,
                this.programmingContext.Product,
                new RecoveryOperationDefinition(this.programmingContext.StateData.Nodes
                    .Where(n => this.programmingContext.StateData.StartedProgrammedNodes.Contains(n.NodeId)).ToList()),
                null,
                this.programmingContext.Identifier);

            this.stateController = this.stateControllerFactory.CreateStateController(this.programmingContext);

            this.programmingContext.AddProgrammingErrorReport(ProgrammingErrorSeverity.Warning, "Recovery flow");
            
            // In the recovery run any error ends the client stream, and normal completion is also
            // reported as RestoreWithFailedProgrammingException, so even a finished recovery ends
            // the stream with an error.
            this.subscription = this.stateController.Observable.Subscribe(
                this.OnNextActions,
                x => { this.subject.OnError(x); },
                () => { this.subject.OnError(new RestoreWithFailedProgrammingException()); });

            this.stateController.Run();
        }
    }
}
