/*
 * Settings shared by every vehicle adapter builder; each call returns the builder so calls can be
 * chained before Build.
 */
using System;
using System.Reactive.Subjects;
using Torronix.Apis.Cache;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IAdapterBuilderBase : IBuildable<IAdapter>
    {
        /// <summary>
        /// Sets the identifier and the correlation identifier of the adapter to build.
        /// </summary>
        IAdapterBuilderBase WithIdentifiers(Guid id, Guid correlationId = default(Guid));

        /// <summary>
        /// Sets the cache the adapter reads from and writes to.
        /// </summary>
        IAdapterBuilderBase WithCache(ICache cache);

        /// <summary>
        /// Sets the progress status the adapter reports into.
        /// </summary>
        IAdapterBuilderBase WithProgress(ProgressStatus progress);

        /// <summary>
        /// Attaches a subject that receives every response of the adapter.
        /// </summary>
        IAdapterBuilderBase WithSubscriber(Subject<IResponse> observer);

        /// <summary>
        /// Sets the partner id the fingerprint is made from.
        /// </summary>
        IAdapterBuilderBase WithPartnerId(string partnerId);

        /// <summary>
        /// Forces the adapter to read from the vehicle rather than from the cache.
        /// </summary>
        IAdapterBuilderBase WithForcedReadOut(bool forcedReadOut);
    }
}
