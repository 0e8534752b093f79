/*
 * Runs a product programming operation by driving a state controller built from the shared
 * programming context and relaying its responses through a private subject. ExecuteAsync
 * subscribes first and then starts the controller. Both an ActionErrorResponse and a
 * KeyCyclingResponse set a flag that lets one Retry or Cancel run the controller again, and both
 * of those calls mark the context as needing a reconnect. A permanent error cancels right away and
 * is not forwarded. Completion is passed straight to subscribers without changing the state data
 * or saving to the cache.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Exceptions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.Nams.ReportProgrammingChanges;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming
{
    /// <summary>
    /// State machine that executes the Product Programming process.
    /// </summary>
    internal class ProductProgramming : IProductProgramming
    {
        /// <summary>
        /// Receives every forwarded controller response; Observable exposes it through
        /// AsObservable, so subscribers cannot push values into it.
        /// </summary>
        private readonly ISubject<IResponse> subject;

        private readonly IProgrammingStateContext programmingContext;

        private readonly IStateController stateController;

        /// <summary>
        /// Set by error and key-cycling responses and cleared by Retry or Cancel; both return early
        /// while it is false.
        /// </summary>
        private bool isActionRequiredFromClient;

        private readonly ILog log;

        /// <param name="log">Logger</param>
        internal ProductProgramming(IProgrammingStateContext programmingContext, ILog log, IStateControllerFactory stateControllerFactory = null)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            this.programmingContext = programmingContext;
            // Defaults to StateControllerFactory when no factory is injected.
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
            log.Trace($"[{LoggingRules.PRODUCT_PROGRAMMING}] ProductProgramming");
            stateController.Observable.Subscribe(
               x =>
               {
                   if (x is ActionErrorResponse)
                   {
                       isActionRequiredFromClient = true;
                       // The exception may be permanent itself or wrap a permanent InnerException.
                       // Because the flag is already set, Cancel passes its guard, and the error
                       // response is not forwarded.
                       if ((((ActionErrorResponse)x).Error is PermanentException)
                            || (((ActionErrorResponse)x).Error.InnerException is PermanentException))
                       {
                           Cancel();
                           return;
                       }
                   }
                   // A key-cycling response is still forwarded below, but it also sets the flag so
                   // a later Retry or Cancel is accepted.
                   if (x is KeyCyclingResponse)
                   {
                       isActionRequiredFromClient = true;
                   }

                   subject.OnNext(x);
               },
               ex => { subject.OnError(ex); },
               () => { subject.OnCompleted(); });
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
            // ReconnectRequired is called first, then the last state is restored as current and
            // existing errors are turned into warnings before Run.
            programmingContext.ReconnectRequired();
            programmingContext.SetLastStateToCurrentState();
            programmingContext.ChangeProgrammingErrorsToWarning();
            // When the context reports it is waiting for key cycling, no "Retry initialized"
            // warning is logged or reported, though the steps above still run.
            if (!programmingContext.IsWaitingForKeyCycling())
            {
                log.Warn("Retry initialized");
                programmingContext.AddProgrammingErrorReport(ProgrammingErrorSeverity.Warning, "Retry initialized");
            }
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
            // Cancel also marks a reconnect as required, then clears the flag before cancelling
            // the context and running the controller again.
            programmingContext.ReconnectRequired();
            isActionRequiredFromClient = false;
            programmingContext.Cancel();
            stateController.Run();
            log.Trace("Leaving");
        }
    }
}
