/*
 * Hands out J1939 adapter builders. Node reading and fault reading each return a new builder that
 * wraps the supplied request factory. Every other builder kind throws NotSupportedException, so
 * callers can use only those two operations on a J1939 connection. No state is kept between calls,
 * so each call yields an independent builder.
 */
using System;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1939.Builders;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Factories
{
    internal class J1939AdapterBuilderFactory : IProtocolAdapterBuilderFactory
    {
        /// <summary>
        /// A fresh builder is created on every call, and the given apciFactoryRequests is handed
        /// straight to it without checks.
        /// </summary>
        public INodeReaderAdapterBuilder NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => new J1939NodeReaderAdapterBuilder(apciFactoryRequests);

        public IFaultReaderAdapterBuilder FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => new J1939FaultReaderAdapterBuilder(apciFactoryRequests);

        /// <summary>
        /// All ten remaining builder kinds throw at once and never use the argument; this includes
        /// both parameter writer variants. Supporting one means replacing its throw with a builder
        /// here.
        /// </summary>
        public IFaultClearanceAdapterBuilder FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IEswProgrammerAdapterBuilder EswProgrammerAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IParameterReaderAdapterBuilder ParameterReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IParameterWriterAdapterBuilder VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IParameterWriterAdapterBuilder ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IBroadcastAdapterBuilder BroadcastAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public ISetECUInNormalModeAdapterBuilder SetEcuInNormalModeAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public ITrafficAdapterBuilder TrafficAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IRoutineExecutorAdapterBuilder RoutineExecutorAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();

        public IParameterMonitoringAdapterBuilder ParameterMonitoringAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
            => throw new NotSupportedException();
    }
}
