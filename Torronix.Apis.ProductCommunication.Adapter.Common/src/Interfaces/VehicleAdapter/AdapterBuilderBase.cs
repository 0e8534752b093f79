/*
 * Holds the shared state and fluent setup for adapter builders: the constructor takes logging and
 * the request service from the factory requests, each With method records one setting and returns
 * the same builder so calls chain, and derived classes read the gathered state in Build. Responses
 * flow through the Subject field, and WithSubscriber attaches observers to it, so observers should
 * be added before responses are pushed, because a plain Subject does not replay earlier ones.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.Cache;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    /// <inheritdoc cref="IAdapterBuilderBase" />
    internal abstract class AdapterBuilderBase : IAdapterBuilderBase

    {
        #region Variable

        /// <summary>
        /// Variable that handles data streaming.
        /// </summary>
        public ISubject<IResponse> Subject;

        #endregion Variable
        
        /// <summary>
        /// Constructor for the Abstract class AdapterBuilderBase
        /// </summary>
        /// <param name="apciFactoryRequest"></param>
        protected AdapterBuilderBase(IApciFactoryRequests apciFactoryRequest)
        {
            if (apciFactoryRequest == null) throw new ArgumentNullException(nameof(apciFactoryRequest));

            Subject = new Subject<IResponse>();
            Log = apciFactoryRequest.Log;
            // Cache stays null until WithCache supplies one, so derived builders must allow for a
            // missing cache.
            Cache = null;
            ApciFactoryRequests = apciFactoryRequest;
        }

        /// <inheritdoc />
        public Guid CorrelationID { get; set; }

        /// <inheritdoc />
        public Guid Identifier { get; set; }

        /// <inheritdoc />
        public IApciFactoryRequests ApciFactoryRequests { get; set; }

        /// <inheritdoc />
        public ILog Log { get; set; }

        /// <inheritdoc />
        public bool ForcedReadOut = false;

        /// <inheritdoc />
        public IAdapterBuilderBase WithIdentifiers(Guid id, Guid correlationId = default(Guid))
        {
            Identifier = id;
            // Omitting correlationId stores Guid.Empty.
            CorrelationID = correlationId;
            return this;
        }

        /// <inheritdoc />
        public ProgressStatus Progress { get; set; }
        /// <inheritdoc />
        public ICache Cache { get; set; }

        /// <inheritdoc />
        public IAdapterBuilderBase WithCache(ICache cache)
        {
            Cache = cache;
            return this;
        }

        /// <inheritdoc />
        public IAdapterBuilderBase WithProgress(ProgressStatus progress)
        {
            Progress = progress;
            return this;
        }

        /// <inheritdoc />
        public IAdapterBuilderBase WithSubscriber(Subject<IResponse> observer)
        {
            // The given subject becomes an observer of Subject, so every response pushed into
            // Subject is forwarded to it; calling this twice with the same subject forwards each
            // response twice.
            Subject.Subscribe(observer);
            return this;
        }

        #region Fingerprint

        /// <summary>
        /// SetFingerprint
        /// </summary>
        protected string Fingerprint { get; private set; }

        /// <inheritdoc />
        public IAdapterBuilderBase WithPartnerId(string partnerId)
        {
            // A null partner id fails here instead of being passed to SetFingerprint.
            if (partnerId == null) throw new ArgumentNullException(nameof(partnerId));

            // The fingerprint comes from the factory requests service; this builder only keeps the
            // returned string for derived classes to read.
            Fingerprint = ApciFactoryRequests.SetFingerprint(partnerId);

            return this;
        }
        #endregion

        /// <inheritdoc />
        public IAdapterBuilderBase WithForcedReadOut(bool forcedReadOut)
        {
            ForcedReadOut = forcedReadOut;
            return this;
        }

        /// <inheritdoc />
        public abstract IAdapter Build();
    }
}
