/*
 * Lazily creates and caches one connection carrier built from a communication interface adapter.
 * GetConnectionCarrier returns the cached carrier, or reads the interface carrier's adapter and
 * settings and has the subclass build a new one through CreateConnectionCarrier. Any failure there
 * is logged and rethrown as the exception GetExceptionFromApciError produces. CloseConnection
 * closes the cached connection and clears the cache, so the next GetConnectionCarrier builds a
 * fresh carrier; Dispose only calls CloseConnection.
 */
using System;

using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.ApciPlus.Communication;

namespace Torronix.Apis.ProductCommunication.Adapter.Common
{
    internal abstract class ConnectionAdapter : IConnectionAdapter
    {
        protected readonly ICommunicationInterfaceAdapter communicationInterfaceAdapter;
        protected readonly ILog log;
        private IConnectionCarrier connectionCarrier;
        private readonly IApciConverterExtensions apciConverterExtensions;

        protected ConnectionAdapter(ICommunicationInterfaceAdapter communicationInterfaceAdapter, ILog log)
        {
            this.communicationInterfaceAdapter = communicationInterfaceAdapter ?? throw new ArgumentNullException(nameof(communicationInterfaceAdapter));
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            apciConverterExtensions = new Exceptions.ApciConverterExtensions(null);
        }

        public IConnectionCarrier GetConnectionCarrier()
        {
            try
            {
                log.Trace("Entering");
                if (connectionCarrier != null)
                {
                    log.Trace("Leaving");
                    return connectionCarrier;
                }

                // The as cast yields null when the object is not an IAdapter, which the next line
                // checks.
                var apciAdapter = communicationInterfaceAdapter.GetCommunicationInterfaceCarrier().CommunicationInterface as IAdapter;

                apciAdapter.ArgumentNullExceptionOnNull(nameof(apciAdapter));

                // The settings may come out null from the as cast and are passed on unchecked.
                var adapterSettings = communicationInterfaceAdapter.GetCommunicationInterfaceCarrier().CommunicationInterfaceSettings as IAdapterSettings;

                connectionCarrier = CreateConnectionCarrier(apciAdapter, adapterSettings);

                log.Trace("Leaving");
                return connectionCarrier;
            }
            catch (Exception apciException)
            {
                log.Error($"Unable to open adapter connection. {apciException}");
                // The cache is left null here, so the next call tries to build the carrier again.
                throw apciConverterExtensions.GetExceptionFromApciError(apciException);
            }
        }

        public void CloseConnection()
        {
            try
            {
                log.Trace("Entering");
                // Closing with nothing cached returns at once, so repeated closes do nothing.
                if (connectionCarrier == null)
                {
                    return;
                }

                connectionCarrier.Connection?.Close();
                connectionCarrier = null;
                log.Trace("Leaving");
            }
            catch (Exception apciException)
            {
                log.Error($"Unable to close adapter connection. {apciException}");
                // If Close throws, the cache is not cleared and GetConnectionCarrier keeps
                // returning the same carrier.
                throw;
            }
        }

        protected abstract IConnectionCarrier CreateConnectionCarrier(IAdapter apciAdapter, IAdapterSettings adapterSettings);

        public void Dispose()
        {
            CloseConnection();
        }
    }
}
