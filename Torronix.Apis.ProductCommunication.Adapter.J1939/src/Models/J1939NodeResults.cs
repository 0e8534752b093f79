using System.Collections.Generic;
using Torronix.ApciPlus.Architecture.Entities;
using Torronix.ApciPlus.Architecture.Results;

namespace Torronix.Apis.ProductCommunication.Adapter.J1939.Models
{
    /// <summary>
    /// Nodes found by one J1939 node request.
    /// </summary>
    internal class J1939NodeResults : List<INode>, INodeResults
    {
        public J1939NodeResults()
        {
        }

        public J1939NodeResults(IEnumerable<J1939Node> nodes) : base(nodes)
        {
        }

        /// <summary>
        /// Hands the nodes to the vehicle, which builds its node list from them.
        /// </summary>
        public void Fill(IVehicle vehicle)
        {
            vehicle.Load(this);
        }
    }
}
