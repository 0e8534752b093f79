using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// A routine as a caller describes it: which routine, with which input, on which node.
    /// </summary>
    public interface IRoutine
    {
        /// <summary>
        /// Gets the routine code.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Gets the routine input; null when the routine takes none.
        /// </summary>
        IValue InputValue { get; }

        /// <summary>
        /// Gets the node that runs the routine.
        /// </summary>
        NodeId NodeId { get; }
    }
}
