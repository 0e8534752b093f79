/*
 * Keeps the duration set through WithDuration. Build gets a traffic request for that duration from
 * the factory requests and wraps it in a J1587TrafficAdapter with the base builder's log, subject
 * and progress.
 */
using System;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Builders
{
    /// <summary>
    /// Builds the adapter that watches the J1587 bus traffic for a given time.
    /// </summary>
    internal sealed class J1587TrafficAdapterBuilder : AdapterBuilderBase, ITrafficAdapterBuilder
    {
        private int duration;

        internal J1587TrafficAdapterBuilder(IApciFactoryRequests apciFactoryRequest)
            : base(apciFactoryRequest)
        {
        }

        /// <summary>
        /// The duration is in milliseconds.
        /// </summary>
        public ITrafficAdapterBuilder WithDuration(int duration)
        {
            // The value is not checked. Zero, negative or never-set values reach GetTrafficRequest
            // unchanged, and the field defaults to 0.
            this.duration = duration;
            return this;
        }

        public override IAdapter Build()
        {
            Log.Trace("Entering");
            try
            {
                var request = ApciFactoryRequests.GetTrafficRequest(duration);
                var adapter = new J1587TrafficAdapter(Log, request, Subject, Progress);
                Log.Trace("Leaving");
                return adapter;
            }
            catch (Exception exception)
            {
                Log.Error($"Unable to build traffic adapter {exception}");
                // The bare throw rethrows the same exception with its stack trace after logging.
                throw;
            }
        }
    }
}
