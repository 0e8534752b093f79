/*
 * Supplies the J1587 protocol's adapter builders: each method hands the caller's
 * IApciFactoryRequests to the constructor of a matching J1587 builder and returns a new instance
 * on every call. The class holds no fields, so the methods can be called in any order and share
 * nothing through the factory itself. Any sharing between builders comes only from the single
 * IApciFactoryRequests object that the caller passes to each of them.
 */
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Adapter.J1587.Builders;

namespace Torronix.Apis.ProductCommunication.Adapter.J1587.Factories
{
    /// <summary>
    /// Implements the common IProtocolAdapterBuilderFactory contract, so a caller picks the
    /// protocol by picking this factory and then asks it for builders without naming the concrete
    /// J1587 types.
    /// </summary>
    internal class J1587AdapterBuilderFactory : IProtocolAdapterBuilderFactory
    {
        public IFaultReaderAdapterBuilder FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587FaultReaderAdapterBuilder(apciFactoryRequests);
        }

        public IFaultClearanceAdapterBuilder FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587FaultClearanceAdapterBuilder(apciFactoryRequests);
        }

        public IEswProgrammerAdapterBuilder EswProgrammerAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587EswProgrammerAdapterBuilder(apciFactoryRequests);
        }

        public INodeReaderAdapterBuilder NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1578NodeReaderAdapterBuilder(apciFactoryRequests);
        }

        public IParameterReaderAdapterBuilder ParameterReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587ParameterReaderAdapterBuilder(apciFactoryRequests);
        }

        /// <summary>
        /// This method and ParameterWriterAdapterBuilder both return IParameterWriterAdapterBuilder
        /// but construct different concrete J1587 builders, so the method the caller chooses, not
        /// the return type, decides which writer is built.
        /// </summary>
        public IParameterWriterAdapterBuilder VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587VehicleParameterWriterAdapterBuilder(apciFactoryRequests);
        }

        public IParameterWriterAdapterBuilder ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587ParameterWriterAdapterBuilder(apciFactoryRequests);
        }

        public IBroadcastAdapterBuilder BroadcastAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587BroadcastAdapterBuilder(apciFactoryRequests);
        }

        public ISetECUInNormalModeAdapterBuilder SetEcuInNormalModeAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587SetECUInNormalModeAdapterBuilder(apciFactoryRequests);
        }

        public ITrafficAdapterBuilder TrafficAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            return new J1587TrafficAdapterBuilder(apciFactoryRequests);
        }

        public IRoutineExecutorAdapterBuilder RoutineExecutorAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            throw new System.NotImplementedException();
        }

        public IParameterMonitoringAdapterBuilder ParameterMonitoringAdapterBuilder(IApciFactoryRequests apciFactoryRequests)
        {
            throw new System.NotImplementedException();
        }
    }
}
