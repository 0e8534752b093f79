/*
 * Maps each adapter kind to its ISO 15765 builder, handing the caller's IApciFactoryRequests
 * unchanged to the builder's constructor. Nine methods return a new builder on every call, and the
 * factory itself holds no state. The broadcast, set-ECU-in-normal-mode and traffic kinds throw
 * NotSupportedException instead. Callers therefore get a failure at the moment they ask for a kind
 * this protocol lacks, not a null builder they would trip over later.
 */
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Factories
{
    using System;
    using Builders;
    using Common;
    using Common.Extensions;
    using Common.Interfaces.VehicleAdapter;

    internal class Iso15765AdapterBuilderFactory : IProtocolAdapterBuilderFactory
    {
        public IFaultReaderAdapterBuilder FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765FaultReaderAdapterBuilder(apciFactoryRequests);
        }

        public IFaultClearanceAdapterBuilder FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765FaultClearanceAdapterBuilder(apciFactoryRequests);
        }

        public IEswProgrammerAdapterBuilder EswProgrammerAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765EswProgrammerAdapterBuilder(apciFactoryRequests);
        }

        public IParameterReaderAdapterBuilder ParameterReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765ParameterReaderAdapterBuilder(apciFactoryRequests);
        }

        public IParameterWriterAdapterBuilder ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765ParameterWriterAdapterBuilder(apciFactoryRequests);
        }

        /// <summary>
        /// This method has the same IParameterWriterAdapterBuilder return type as
        /// ParameterWriterAdapterBuilder, so the type can't tell the two apart. The method chosen
        /// decides whether the vehicle-level builder or the plain parameter writer builder is
        /// created.
        /// </summary>
        public IParameterWriterAdapterBuilder VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765VehicleParameterWriterAdapterBuilder(apciFactoryRequests);
        }

        public INodeReaderAdapterBuilder NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765NodeReaderAdapterBuilder(apciFactoryRequests);
        }

        public IRoutineExecutorAdapterBuilder RoutineExecutorAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765RoutineExecutorAdapterBuilder(apciFactoryRequests);
        }

        public IBroadcastAdapterBuilder BroadcastAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            // Throwing here makes a request for a kind ISO 15765 doesn't support fail at once,
            // before any builder or adapter exists.
            throw new NotSupportedException(
                "Trying to invoke a broadcast adapter on iso15765. This is functionallity is only supported on J1587");
        }

        public ISetECUInNormalModeAdapterBuilder SetEcuInNormalModeAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            throw new NotSupportedException(
                "Trying to invoke a SetECUInNormalModeAdapter on iso15765. This is functionallity is only supported on J1587");
        }

        public ITrafficAdapterBuilder TrafficAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            throw new NotSupportedException(
                "Trying to invoke a broadcast adapter on iso15765. This is functionallity is only supported on J1587");
        }

        public IParameterMonitoringAdapterBuilder ParameterMonitoringAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new Iso15765ParameterMonitoringAdapterBuilder(apciFactoryRequests);
        }
    }
}
