using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Lets one node be given where the scheduler takes several, as in
    /// <see cref="IActivityScheduler.Schedule"/>.
    /// </summary>
    public static class NodeExtensions
    {
        /// <summary>
        /// Returns the node as a sequence holding only it.
        /// </summary>
        public static IEnumerable<Node> AsEnumerable(this Node node)
        {
            return new[] { node };
        }
    }
}
