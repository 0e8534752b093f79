/*
 * Defines an update operation over the given nodes. One flag picks the state factory passed to the
 * base class and, through IsRecoverable, the programming object built later. The constructor must
 * store the flag so that GetProductProgramming stays consistent with the factory chosen in the
 * base call.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Updates the software of the given nodes, with or without recovery of the nodes whose
    /// programming started when the update fails.
    /// </summary>
    public class UpdateOperationDefinition : OperationDefinition
    {
        internal override OperationType OperationType => OperationType.Update;

        internal override OperationName OperationName => OperationName.Update;

        /// <summary>
        /// The cast to IStateFactory gives the conditional expression one type, because its two
        /// branches are different classes.
        /// </summary>
        public UpdateOperationDefinition(List<Node> nodes, bool withRecovery)
            : base(withRecovery ? (IStateFactory)new ProgrammingWithRecoveryStateFactory() : new ProgrammingWithoutRecoveryStateFactory())
        {
            RequestedNodes = nodes;
            IsRecoverable = withRecovery;
        }

        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            // With withRecovery true, the flow uses ProgrammingWithRecoveryStateFactory and this
            // returns ProductProgrammingWithRecovery; with false, both are the plain variants.
            return IsRecoverable ? (IProductProgramming)new ProductProgrammingWithRecovery(programContext, log) : new ProductProgramming(programContext, log);
        }
    }
}
