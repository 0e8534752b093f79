using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Provides the routine definition request definition message.
    /// </summary>
    public class RoutineDefinition : IRoutineDefinition
    {
        /// <summary>
        /// Gets the routine code.
        /// </summary>
        /// <value>
        /// Routine code.
        /// </value>
        public string RoutineCode { get; set; }

        /// <summary>
        /// Gets the routine input.
        /// </summary>
        /// <value>
        /// The routine input value.
        /// </value>
        public IValue RoutineInput { get; set; }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>
        /// Node on the <see cref="RoutineDefinition"/> class is the target ECU.
        /// </value>
        public Node Node { get; set; }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool IsValid() => !string.IsNullOrEmpty(this.RoutineCode) && Node != null;
    }
}
