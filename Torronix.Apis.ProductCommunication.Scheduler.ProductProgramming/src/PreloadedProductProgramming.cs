/*
 * Runs a preloaded programming operation by driving a state controller built from the shared
 * programming context and relaying the controller's responses to outside subscribers through a
 * private subject. ExecuteAsync must be called first, because it subscribes to the controller and
 * only then starts it. An ActionErrorResponse sets a flag that lets a single Retry or Cancel run
 * the controller again, while a permanent error cancels right away instead of being forwarded.
 * When the controller completes, the state data is marked completed and preloaded and saved to the
 * persistent cache before subscribers are told of completion.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// State machine that executes the Preloaded Programming process.
    /// </summary>
    internal class PreloadedProductProgramming : IProductProgramming
    {
        /// <summary>
        /// Receives every forwarded controller response; Observable hands it out through
        /// AsObservable, so subscribers can listen but cannot push values into it.
        /// </summary>
        private readonly ISubject<IResponse> subject;

        private readonly IProgrammingStateContext programmingContext;

        private readonly IStateController stateController;

        /// <summary>
        /// Set by an ActionErrorResponse and cleared by Retry or Cancel; both return at once while
        /// it is false, so each error allows at most one resume or cancellation.
        /// </summary>
        private bool isActionRequiredFromClient;

        private readonly ILog log;

        /// <param name="log">Logger</param>
        internal PreloadedProductProgramming(IProgrammingStateContext programmingContext, ILog log, IStateControllerFactory stateControllerFactory = null)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.programmingContext = programmingContext;
            // Falls back to StateControllerFactory when no factory is passed, so the controller
            // can be swapped by supplying a different factory.
            IStateControllerFactory factory = stateControllerFactory ?? new StateControllerFactory();
            stateController = factory.CreateStateController(programmingContext);
            subject = new Subject<IResponse>();
        }

        /// <summary>
        /// Exposes the state data through an observable
        /// </summary>
        public IObservable<IResponse> Observable => subject.AsObservable();

        /// <summary>
        /// Entry point to start method
        /// </summary>
        public void ExecuteAsync()
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.PRODUCT_PROGRAMMING}] PreloadedProductProgramming");
            // The subscription is made before Run so the handler is attached before the controller
            // starts emitting responses.
            stateController.Observable.Subscribe(
               x =>
               {
                   if (x is ActionErrorResponse)
                   {
                       isActionRequiredFromClient = true;
                       // A PermanentException counts whether it is the error itself or wrapped one
                       // level deep as its InnerException. The flag was set just above, so Cancel
                       // passes its guard, and the error response is not forwarded to subscribers.
                       if ((((ActionErrorResponse)x).Error is PermanentException)
                            || (((ActionErrorResponse)x).Error.InnerException is PermanentException))
                       {
                           Cancel();
                           return;
                       }
                   }
                   subject.OnNext(x);
               },
               ex => { subject.OnError(ex); },
               () =>
               {
                   // Order matters: the completed state and the IsPreloaded flag are set before
                   // SaveInPersistentCache so the saved copy holds them, and subscribers get
                   // OnCompleted only after the save.
                   programmingContext.StateData.CurrentState = ProgrammingFlowState.Completed;
                   (programmingContext.StateData.OperationDefinitions as PreloadOperationDefinition).IsPreloaded = true;
                   programmingContext.SaveInPersistentCache();
                   subject.OnCompleted();
               });
            stateController.Run();
        }

        /// <summary>
        /// Method used to restart the process
        /// </summary>
        public void Retry()
        {
            log.Trace("Entering");
            if (!isActionRequiredFromClient)
            {
                return;
            }
            // The context steps run before the flag is cleared and the controller is run again:
            // the last state becomes the current one, existing programming errors become warnings,
            // and a "Retry initialized" warning is logged and reported.
            programmingContext.SetLastStateToCurrentState();
            programmingContext.ChangeProgrammingErrorsToWarning();
            log.Warn("Retry initialized");
            programmingContext.AddProgrammingErrorReport(ProgrammingErrorSeverity.Warning, "Retry initialized");
            // Cleared before Run, so an error response raised during the new run can set it again
            // and allow another Retry.
            isActionRequiredFromClient = false;
            stateController.Run();
            log.Trace("Leaving");
        }

        /// <summary>
        /// Method used to cancel the process
        /// </summary>
        public void Cancel()
        {
            log.Trace("Entering");
            if (!isActionRequiredFromClient)
            {
                return;
            }
            // When reached from the permanent-error branch, this clears the flag set a moment
            // earlier. Run is called after programmingContext.Cancel so the controller carries the
            // cancelled context forward.
            isActionRequiredFromClient = false;
            programmingContext.Cancel();
            stateController.Run();
            log.Trace("Leaving");
        }
    }
}
