/*
 * Defines an abstract activity with a fresh Identifier, a settable CorrelationId and a Priority
 * defaulting to int.MaxValue, which routes every observer into a response subject supplied at
 * construction. Subclasses implement ExecuteAsync to produce responses and GetJSON to serialize
 * themselves, while Subscribe forwards straight to the subject. Explicit disposal and the
 * finalizer both funnel into Dispose(bool), which records disposal only once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// BaseClass for all Activies which has a subject attribute, and is able to dispose this.
    /// <para>Supports Executable-, Observable-, IJsonable-Interface.</para>
    /// </summary>
    internal abstract class ActivityBase<T> : IActivity
    {
        /// <summary>
        /// Set by the first call of Dispose(bool) so later calls return without repeating any work.
        /// </summary>
        [SuppressMessage("Usage", "RCS1213:Remove unused member declaration.", Justification = "Conditional compiled.")]
        private bool alreadyDisposed;

        /// <inheritdoc />
        public Guid CorrelationId { get; set; }

        /// <inheritdoc />
        public Guid Identifier { get; } = Guid.NewGuid();

        /// <inheritdoc />
        public int Priority { get; set; } = int.MaxValue;

        /// <summary>
        /// The <see cref="ISubject{T}"/> which could serve all object run against it.
        /// </summary>
        protected ISubject<IResponse> Subject { get; set; } = new AsyncSubject<IResponse>();

        /// <summary>
        /// Ctor for this Base 
        /// </summary>
        /// <param name="subject">A subject the Activities uses to run.</param>
        protected ActivityBase(ISubject<IResponse> subject)
        {
            // Null is rejected here so Subscribe can always forward to a subject; the supplied
            // subject replaces the default set by the property initializer.
            this.Subject = subject ?? throw new ArgumentNullException(this.GetType().FullName + ".ActivityBase - It is not allowed to provide null as value for ISubject<IResponse>");
        }

        #region IRunCommunication

        /// <inheritdoc/>
        public abstract IObservable<IResponse> ExecuteAsync(CancellationToken cancelToken = default, IScheduler? subscribeOnScheduler = default);

        #endregion

        #region IObservablModel

        /// <inheritdoc/>
        public virtual IDisposable Subscribe(IObserver<IResponse> observer) => this.Subject.Subscribe(observer);
        
        #endregion

        #region IJsonable

        /// <inheritdoc />
        public abstract string GetJSON(bool includeTypeNames = false);

        #endregion

        #region IDisposable

        /// <summary>
        /// Receives true from Dispose() and false from the finalizer; overrides should call this
        /// base method so the flag is set.
        /// </summary>
        protected virtual void Dispose(bool isCallerDisposeMethod)
        {
            if (this.alreadyDisposed)
            {
                return;
            }

            this.alreadyDisposed = true;
        }

        public void Dispose()
        {
            this.Dispose(isCallerDisposeMethod: true);
            // Stops the finalizer from running Dispose(false) again after an explicit dispose.
            GC.SuppressFinalize(this);
        }

        ~ActivityBase()
        {
            this.Dispose(isCallerDisposeMethod: false);
        }
        #endregion IDisposable
    }
}
