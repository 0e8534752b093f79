using Torronix.Apis.Domain.Parameters.Values;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common
{
    /// <summary>
    /// Provides the Routine Definition for diagnostic routines.
    /// </summary>
    public interface IRoutineDefinition
    {
        /// <summary>
        /// Gets the routine code.
        /// </summary>
        /// <value>
        /// Routine code.
        /// </value>
        string RoutineCode { get; set; }

        /// <summary>
        /// Gets the routine input.
        /// </summary>
        /// <value>
        /// The routine input value.
        /// </value>
        IValue RoutineInput { get; set; }

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>
        /// Node on the <see cref="Node"/> class is the target ECU.
        /// </value>
        Node Node { get; set; }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        bool IsValid();
    }
}
