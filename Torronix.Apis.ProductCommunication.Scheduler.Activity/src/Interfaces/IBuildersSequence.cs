using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// A request that turns itself into chains of adapter builders for a protocol.
    /// </summary>
    internal interface IBuildersSequence
    {
        /// <summary>
        /// Gets the builder chains of the request for the protocol of the communication holder;
        /// each chain runs its builders one after another, and the chains run side by side.
        /// </summary>
        /// <param name="communicationHolder">The communication holder of the protocol.</param>
        /// <returns>The builder chains.</returns>
        IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder);
    }
}
