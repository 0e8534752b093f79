using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.ApciPlus.Architecture.Commands;
using Torronix.ApciPlus.Architecture.Commands.SetEcuNormalMode;
using Torronix.ApciPlus.ApciWrapper;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.SAEJ1587;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587
{
    /// <summary>
    /// Adapter which supports out the J1587 SetEcuNormalMode command
    /// </summary>
    /// <seealso cref="AdapterBase{T}" />
    /// <seealso cref="ISetECUInNormalModeAdapter" />
    internal sealed class J1587SetECUInNormalModeAdapter : AdapterBase<ISetECUInNormalModeAdapter>, ISetECUInNormalModeAdapter
    {
        private readonly ILog log;
        private bool alreadyDisposed;
        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        private ISetEcuNormalMode Request { get; }

        /// <summary>
        /// The used communication protocol
        /// </summary>
        public Protocols Protocol => Protocols.J1587;

        /// <summary>
        /// Initializes a new instance of the <see cref="J1587SetECUInNormalModeAdapter"/> class.
        /// </summary>
        /// <param name="log">To use for calling the Errorlogger service.</param>
        /// <param name="request">The Request.</param>
        /// <param name="subject">Subject to use.</param>
        /// <param name="progress">The progressstatus of this adapter.</param>
        internal J1587SetECUInNormalModeAdapter(ILog log, ISetEcuNormalMode request, ISubject<IResponse> subject, ProgressStatus progress)
            : base(subject, progress)
        {
            this.log = log;
            this.Request = request;
        }

        /// <summary>
        /// Executes the Request as an asynchronous operation.
        /// </summary>
        /// <param name="cancelToken">Token to attach CancellationToken to the instance so that it can be cancelled later.</param>
        /// <param name="subscribeOnScheduler">The scheduler to use</param>
        /// <returns>
        /// An observable of command responses.
        /// </returns>
        public IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default(CancellationToken), IScheduler subscribeOnScheduler = null)
        {
            // Set ApciPassword key, to prevent some development mistakes
            this.log.Trace("Entering");
            // Subscriptions are attached before the request starts, so early progress or
            // completion events reach the stream.
            this.SetupSubscriptions();

            // The static password is set on every execution, before the request runs; this is a
            // process-wide setting shared with other Apci users.
            Apci.ApciPassword = ApciKeys.ApciPassword;

            try
            {
                this.log.Trace($"[{LoggingRules.ProtocolRules}] J1587BroadcastAdapter");
                // Null is passed as the user state; the result arrives through AsyncOpCompleted.
                this.Request.ExecuteAsync(null);
            }
            catch (Exception e)
            {
                this.log.Error($"Failed to execute J1587BroadcastAdapter request {e}");
                // A synchronous start failure is sent as OnError rather than thrown.
                this.OnError(e.GetExceptionFromApciError());
            }

            this.log.Trace("Leaving");
            return this.AsObservable().OfType<IResponse>();
        }

        private void SetupSubscriptions()
        {
            this.subscriptions.Add(Observable.FromEventPattern<SetEcuNormalModeProgressChangedEvent, ISetEcuNormalModeProgressChangedArgs>(
                    h => this.Request.ProgressChanged += h,
                    h => this.Request.ProgressChanged -= h)
                .Subscribe(
                    x =>
                    {
                        // Only a changed percentage, as reported by UpdateProgress, is traced.
                        if (this.ProgressStatus.UpdateProgress(x.EventArgs.ProgressPercentage))
                        {
                            this.log.Trace($"[{LoggingRules.LocalCommand}] Percentage: {x.EventArgs.ProgressPercentage}");
                        }
                    },
                    x =>
                    {
                        this.log.Error($"Recieved error event. {x}");
                        this.OnError(x);
                    }));

            this.subscriptions.Add(Observable.FromEventPattern<SetEcuNormalModeAsyncCompletedEvent, ISetEcuNormalModeAsyncCompletedArgs>(
                    h => this.Request.AsyncOpCompleted += h,
                    h => this.Request.AsyncOpCompleted -= h)
                .Subscribe(
                    x =>
                    {
                        // An error on the completed event ends the stream with OnError and sends
                        // no response.
                        if (x.EventArgs.Error != null)
                        {
                            this.log.Error("Apci returned error on completed event");
                            this.log.Trace($"[{LoggingRules.ProtocolResult}] J1587SetECUInNormalMode");
                            this.OnError(x.EventArgs.Error.GetExceptionFromApciError());
                            this.subscriptions.Clear();
                            return;
                        }

                        this.log.Trace($"[{LoggingRules.ProtocolResult}] J1587SetECUInNormalMode");

                        // SetEcuNormalModeResults is read without a null check, so a completion
                        // with no error and no results would throw inside this handler.
                        var response = new J1587SetECUInNormalModeResponse(x.EventArgs.SetEcuNormalModeResults.LoginStatusUnknown);

                        // Exactly one response is sent, then the stream completes.
                        this.OnNext(response);
                        this.OnCompleted();
                        this.subscriptions.Clear();
                    },
                    x =>
                    {
                        this.log.Error($"Failed to Set ECU in normal mode, {x}");
                        this.OnError(x);
                    }));
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources. Can be called multiple times.
        /// </summary>
        /// <param name="isCallerDisposeMethod">True - method call comes from IDisposable.dispose() method,
        /// False - method call comes from destructor</param>
        protected override void Dispose(bool isCallerDisposeMethod)
        {
            this.log.Trace("Entering");
            // Repeated Dispose calls return early; the entry trace is still written every time.
            if (this.alreadyDisposed)
            {
                // dispose once!
                return;
            }

            this.alreadyDisposed = true;
            this.subscriptions.Dispose();

            // The base is always called with true, whatever the caller passed.
            base.Dispose(true);
            this.log.Trace("Leaving");
        }
    }
}
