using System;
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Describes a programming operation: what is ordered from the product services, for which nodes,
    /// and which flow of states programs it.
    /// </summary>
    public abstract class OperationDefinition
    {
        private readonly IStateFactory stateFactory;

        /// <summary>
        /// Identifies the operation; its state is cached under this id.
        /// </summary>
        public Guid OperationId { get; set; } = Guid.NewGuid();

        public bool IsRecoverable { get; protected set; }

        public List<Node> RequestedNodes { get; protected set; } = new List<Node>();

        internal abstract OperationType OperationType { get; }

        internal abstract OperationName OperationName { get; }

        /// <summary>
        /// A null factory selects the flow for programming without recovery.
        /// </summary>
        internal OperationDefinition(IStateFactory stateFactory)
        {
            this.stateFactory = stateFactory;
        }

        /// <summary>
        /// The parameters sent with the software order; none by default.
        /// </summary>
        internal virtual Dictionary<string, string> GetOperationParams()
        {
            return new Dictionary<string, string>();
        }

        internal abstract IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext);

        internal IStateFactory GetStateFactory()
        {
            return stateFactory ?? new ProgrammingWithoutRecoveryStateFactory();
        }
    }
}
