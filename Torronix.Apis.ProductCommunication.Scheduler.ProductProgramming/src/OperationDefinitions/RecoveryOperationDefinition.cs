/*
 * Defines a recovery operation that runs the RecoveryStateFactory flow over the given nodes. The
 * operation reports the Update type under the Recovery name, and it is programmed through a plain
 * ProductProgramming.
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
    /// Reprograms the nodes whose programming started in a failed update, so they run again.
    /// </summary>
    public class RecoveryOperationDefinition : OperationDefinition
    {
        /// <summary>
        /// The type is the same as UpdateOperationDefinition's, so only OperationName tells the two
        /// apart.
        /// </summary>
        internal override OperationType OperationType => OperationType.Update;

        internal override OperationName OperationName => OperationName.Recovery;

        public RecoveryOperationDefinition(List<Node> nodes) : base(new RecoveryStateFactory())
        {
            RequestedNodes = nodes;
        }

        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            // IsRecoverable is never set here, so no recovery-wrapping programming variant is
            // chosen.
            return new ProductProgramming(programContext, log);
        }
    }
}
