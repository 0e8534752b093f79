using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.StateController;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.Exceptions;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates
{
    /// <summary>
    /// This state is responsible for downloading the reprogramming package from Fido.
    /// </summary>
    internal class SoftwareDownloadState : IState
    {
        /// <summary>
        /// The state context.
        /// </summary>
        private IProgrammingStateContext stateContext;

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name => "SoftwareDownloadState";

        /// <summary>
        /// Gets the next state.
        /// </summary>
        public IState NextState => throw new NotSupportedException();

        /// <summary>
        /// Determines whether this instance is restorable.
        /// </summary>
        public bool IsRestorable()
        {
            // This step is never resumed from a saved point.
            return false;
        }

        /// <summary>
        /// Gets the programming state.
        /// </summary>
        /// <returns>The programming state.</returns>
        public ProgrammingState GetProgrammingState()
        {
            return ProgrammingState.SoftwareDownload;
        }

        /// <summary>
        /// The subscription.
        /// </summary>
        private IDisposable subscription;

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="context">The State Context.</param>
        /// <returns>An observable stream of change in internal <see cref="ProgrammingState"/>.</returns>
        public IObservable<IResponse> Execute(IStateContext context)
        {
            // Observable.Create runs this body once per subscriber, so the cast and the download
            // only happen when something subscribes, and again for every extra subscriber.
            return Observable.Create<IResponse>(
                observer =>
                    {
                        // A context of the wrong type ends the stream with an error, and no
                        // download is started.
                        this.stateContext = context as IProgrammingStateContext;
                        if (stateContext == null)
                        {
                            observer.OnError(
                                new Exception(
                                    "IStateContext should be of type IProgrammingStateContext"));
                            return Disposable.Empty;
                        }

                        stateContext.Log.Trace($"[{LoggingRules.Information}] {Name}");
                        // The references are turned into a list once, so the downloader and the
                        // error message both use the same items.
                        var contentRefs = stateContext.StateData.OrderSoftwareData.ContentReferences.ToList();
                        // The download subscription is kept in a field so Unsubscribe can stop it.
                        // The caller gets Disposable.Empty, so disposing the caller's subscription
                        // does not stop the download.
                        subscription = stateContext.FileDownloader.DownloadFiles(contentRefs)
                            .Subscribe(
                                x => ReportProgress(observer, x),
                                ex =>
                                    {
                                        // The downloader's exception is wrapped as the inner
                                        // exception, and every content reference is listed,
                                        // comma-separated, in the message.
                                        var softwareDownloadException = new SoftwareDownloadException(
                                            "An error occurred when downloading software ["
                                            + string.Join(",", contentRefs) + "] from Fido.",
                                            ex);
                                        stateContext.Log.Error($"A error occured while downloading from Fido. {softwareDownloadException}");
                                        stateContext.Log.Trace($"[{LoggingRules.Error}] {Name} NOK");
                                        observer.OnError(softwareDownloadException);
                                    },
                                () =>
                            {
                                // Progress 100 is always reported on completion, even if the
                                // downloader's last value was lower.
                                ReportProgress(observer, 100);
                                stateContext.Log.Trace($"[{LoggingRules.Out}] {Name} OK");
                                observer.OnCompleted();
                            });

                        return Disposable.Empty;
                    });
        }

        /// <summary>
        /// Reports the progress.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <param name="x">The state progress.</param>
        private static void ReportProgress(IObserver<IResponse> observer, int x)
        {
            // Each raw progress value is tagged with the SoftwareDownload programming state.
            observer.OnNext(new ProgressResponse(ProgrammingState.SoftwareDownload, x));
        }

        /// <summary>
        /// Unsubscribe this instance.
        /// </summary>
        public void Unsubscribe()
        {
            this.subscription?.Dispose();
        }
    }
}
