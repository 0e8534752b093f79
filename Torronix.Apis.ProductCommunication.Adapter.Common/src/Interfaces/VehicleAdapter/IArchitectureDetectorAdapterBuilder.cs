/*
 * Builder of the adapter that detects the protocols spoken on the vehicle bus.
 */
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter
{
    internal interface IArchitectureDetectorAdapterBuilder : IBuildable<IArchitectureDetectorAdapter>
    {
        /// <summary>
        /// Sets the CAN id prefixes, parallel execution and auto-baud of the detection.
        /// </summary>
        IArchitectureDetectorAdapterBuilder WithFilters(ArchitectureDetectorFilterMetadata filterMetadata);
    }
}
