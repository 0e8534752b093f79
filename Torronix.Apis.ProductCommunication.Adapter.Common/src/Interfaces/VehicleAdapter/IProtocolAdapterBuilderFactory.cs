/*
 * Supplies, for one protocol, the builder of each kind of vehicle adapter.
 */
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IProtocolAdapterBuilderFactory
    {
        /// <summary>
        /// Every method takes the APCI request factory the returned builder works with; the shown
        /// builders pass it to their base constructor and use it in Build to create the request.
        /// </summary>
        IFaultReaderAdapterBuilder FaultReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IFaultClearanceAdapterBuilder FaultClearanceAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IEswProgrammerAdapterBuilder EswProgrammerAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IParameterReaderAdapterBuilder ParameterReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IParameterWriterAdapterBuilder ParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        /// <summary>
        /// Returns the same builder interface as ParameterWriterAdapterBuilder. The shown ISO15765
        /// vehicle builder writes all nodes in one update from WithFilters and the single-reader
        /// subscription, and its WithFilterForNodes and WithParameterReaderAPCISubscriptions do
        /// nothing. The J1587 builder does the reverse and uses exactly those two.
        /// </summary>
        IParameterWriterAdapterBuilder VehicleParameterWriterAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        INodeReaderAdapterBuilder NodeReaderAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IRoutineExecutorAdapterBuilder RoutineExecutorAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IBroadcastAdapterBuilder BroadcastAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        ISetECUInNormalModeAdapterBuilder SetEcuInNormalModeAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        ITrafficAdapterBuilder TrafficAdapterBuilder(IApciFactoryRequests apciFactoryRequests);

        IParameterMonitoringAdapterBuilder ParameterMonitoringAdapterBuilder(IApciFactoryRequests apciFactoryRequests);
    }
}
