/*
 * Wraps a reactive subject so derived adapters can push responses, errors and completion to
 * subscribers, and stamps each response with the adapter's identity and correlation id on the way
 * out. Derived classes feed the subject through OnNext, OnError and OnCompleted, and callers
 * attach through Subscribe. The subject is fixed at construction and shared by every subscriber.
 * Each adapter also carries a priority, a progress status and a converter built from optional
 * source nodes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal abstract class AdapterBase<T> : IDisposable, IPrioritizable, IIdentifiable
    {
        /// <summary>
        /// The identifier
        /// </summary>
        public Guid Identifier { get; protected set; }
        /// <summary>
        /// The correlation identifier
        /// </summary>
        public Guid CorrelationId { get; set; }
        /// <summary>
        /// The progress status
        /// </summary>
        public ProgressStatus ProgressStatus { get; protected set; }

        public IApciConverterExtensions ApciConverterExtensions;
        private bool alreadyDisposed;

        /// <summary>
        /// The subject
        /// </summary>
        private ISubject<IResponse> Subject { get; }

        /// <summary>
        /// Passes null for both the progress status and the source nodes, so ProgressStatus starts
        /// out null.
        /// </summary>
        protected AdapterBase(ISubject<IResponse> subject) : this(subject, null, null)
        {
        }

        /// <summary>
        /// Creates a private Subject, so only observers attached through Subscribe receive this
        /// adapter's output.
        /// </summary>
        protected AdapterBase() : this(new Subject<IResponse>())
        {
        }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The Priority value is high within int range. The higher priority has lower Priority value (lower value gets higher priority)..</value>
        public int Priority { get; set; } = Int32.MaxValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterBase{T}" /> class.
        /// </summary>
        protected AdapterBase(ISubject<IResponse> subject, ProgressStatus progressStatus, List<Node> sourceNode = null)
        {
            // A null subject fails here, at construction, rather than on the first publish or
            // subscribe.
            Subject = subject ?? throw new ArgumentNullException(GetType().FullName + ".ActivityBase - It is not allowed to provide null as value for ISubject<IResponse>");
            ProgressStatus = progressStatus;
            // The converter is built on every construction, including through the shorter
            // constructors, where sourceNode is null.
            ApciConverterExtensions = new ApciConverterExtensions(sourceNode);
        }

        /// <summary>
        /// Subscribes the specified observer.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <returns>IDisposable.</returns>
        public virtual IDisposable Subscribe(IObserver<IResponse> observer)
        {
            return Subject.Subscribe(observer);
        }

        /// <summary>
        /// Called when response is received.
        /// </summary>
        /// <param name="response">The response.</param>
        public void OnNext(ResponseBase response)
        {
            // Overwrites any ids the response already carried, so every published response is tied
            // to this adapter's current ids; changing CorrelationId later affects only responses
            // sent afterwards.
            response.CorrelationId = CorrelationId;
            response.Identifier = Identifier;

            Subject.OnNext(response);
        }

        /// <summary>
        /// Called when error occurs.
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected virtual void OnError(Exception exception)
        {
            // On a standard Subject, an error ends the sequence, so later OnNext or OnCompleted
            // calls reach no observer.
            Subject.OnError(exception);
        }

        /// <summary>
        /// Called when all responses are sent.
        /// </summary>
        protected virtual void OnCompleted()
        {
            // As with OnError, completion ends the sequence on a standard Subject, so responses
            // sent afterwards are dropped.
            Subject.OnCompleted();
        }

        /// <summary>
        /// If this method is invoked by the user code with the method parameter true,
        /// then both managed and unmanaged resources must be disposed.
        /// If called by the runtime from inside the finalizer, only unmanaged resources can
        /// be disposed. Be careful when accessing variables from inside this method
        /// if they have already been disposed when called from the runtime.
        /// </summary>
        /// <param name="isCallerDisposeMethod">True if the dispose method was invoked by the user code,
        /// false if the dispose was invoked by the runtime from the runtime's finalizer thread.</param>
        protected virtual void Dispose(bool isCallerDisposeMethod)
        {
            // The flag makes repeated Dispose calls a no-op; the base class releases nothing
            // itself, so derived overrides do the actual cleanup.
            if (alreadyDisposed) return;
            alreadyDisposed = true;

        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so Dispose(false) runs only for
            // adapters never disposed by user code.
            GC.SuppressFinalize(this);
        }

        ~AdapterBase()
        {
            Dispose(false);
        }

        #endregion
    }
}
