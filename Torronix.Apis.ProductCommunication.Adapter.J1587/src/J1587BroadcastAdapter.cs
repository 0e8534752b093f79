/*
 * Runs a J1587 broadcast control command and reports its progress and outcome through the response
 * stream that the adapter base provides. ExecuteAsync first attaches to the command's progress and
 * completion events, then starts the command, and returns the base's stream filtered to IResponse.
 * Progress updates go into the shared ProgressStatus. A completion that carries an error, and any
 * failure on either event subscription, go to OnError; a clean completion goes to OnCompleted.
 * Dispose releases both subscriptions once.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    using Adapter.Common;
    using Adapter.Common.Interfaces.VehicleAdapter;
    using Torronix.Apis.Logging;
    using System;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading;
    using Infrastructure.Messages.Common;
    using Infrastructure.Messages.Interfaces;
    using ApciPlus.Architecture.Commands;
    using Torronix.Apis.Domain.Products;


    internal sealed class J1587BroadcastAdapter : AdapterBase<IBroadcastAdapter>, IBroadcastAdapter
    {
        private readonly ILog log;

        /// <summary>
        /// Makes repeated Dispose calls return early, so the subscriptions and the base are
        /// released only once.
        /// </summary>
        private bool alreadyDisposed;

        /// <summary>
        /// Replaced on each ExecuteAsync call and released in Dispose; the completion subscription
        /// below is handled the same way.
        /// </summary>
        private IDisposable progressSubscription;

        private IDisposable completedSubscription;

        internal J1587BroadcastAdapter(ILog log, IBroadcastControl request, ISubject<IResponse> subject, ProgressStatus progress)
            : base(subject, progress)
        {
            this.log = log;
            this.BroadcastRequest = request;
        }

        private IBroadcastControl BroadcastRequest { get; }

        public Protocols Protocol => Protocols.J1587;

        public IObservable<IResponse> ExecuteAsync(
            CancellationToken cancelToken = new CancellationToken(),
            IScheduler subscribeOnScheduler = null)
        {
            this.log.Trace("Entering");
            // Subscribing before the command starts means events raised while it starts are not
            // missed.
            this.SetupSubscriptions();
            Torronix.ApciPlus.ApciWrapper.Apci.ApciPassword = ApciKeys.ApciPassword;
            try
            {
                this.log.Trace($"[{LoggingRules.ObjectState}] J1587BroadcastAdapter");
                // Any exception thrown while starting is turned into an error on the stream, so
                // callers still get an observable back instead of an exception.
                this.BroadcastRequest.ExecuteAsync(null);
            }
            catch (Exception ex)
            {
                this.log.Error($"Failed to execute J1587BroadcastAdapter request {ex}");
                this.OnError(ex.GetExceptionFromApciError());
            }

            this.log.Trace("Leaving");

            // The stream is returned after the command has started, so a caller that subscribes
            // late may miss notifications pushed before it subscribed.
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            // Disposing the previous subscriptions lets ExecuteAsync run again without attaching
            // the same handlers twice.
            this.progressSubscription?.Dispose();
            this.completedSubscription?.Dispose();

            this.progressSubscription = Observable.FromEventPattern<BroadcastControlProgressChangedEvent, ApciPlus.Architecture.Commands.BroadcastControl.IBroadcastControlProgressChangedEventArgs>(
                h => this.BroadcastRequest.ProgressChanged += h,
                h => this.BroadcastRequest.ProgressChanged -= h).Subscribe(
                    x =>
                        {
                            // A percentage is logged only when UpdateProgress returns true.
                            if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                            {
                                this.log.Trace($"[{LoggingRules.Progress}] Percentage: {x.EventArgs.ProgressPercentage}");
                            }
                        },
                    x =>
                        {
                            this.log.Error($"Received error event. {x}");
                            this.OnError(x);
                        });

            this.completedSubscription = Observable.FromEventPattern<BroadcastControlAsyncCompletedEvent, ApciPlus.Architecture.Commands.BroadcastControl.IBroadcastControlAsyncCompletedEventArgs>(
                 h => this.BroadcastRequest.AsyncOpCompleted += h,
                 h => this.BroadcastRequest.AsyncOpCompleted -= h).Subscribe(
                    x =>
                        {
                            // An error on the completion event ends the stream with OnError, and
                            // the return skips OnCompleted.
                            if (x.EventArgs.Error != null)
                            {
                                this.log.Error("Apci returned error on completed event");
                                this.log.Trace($"[{LoggingRules.Completed}] J1587BroadcastAdapter");
                                this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                                return;
                            }

                            this.log.Trace($"[{LoggingRules.Completed}] J1587BroadcastAdapter");
                            this.OnCompleted();
                        },
                    x =>
                        {
                            this.log.Error($"Failed to changed broadcast on node, {x}");
                            this.OnError(x);
                        });
        }

        protected override void Dispose(bool isCallerDisposeMethod)
        {
            this.log.Trace("Entering");

            if (this.alreadyDisposed)
            {
                return;
            }

            this.alreadyDisposed = true;
            this.progressSubscription?.Dispose();
            this.completedSubscription?.Dispose();

            // Passes true to the base whatever value isCallerDisposeMethod has.
            base.Dispose(true);

            this.log.Trace("Leaving");
        }
    }
}
