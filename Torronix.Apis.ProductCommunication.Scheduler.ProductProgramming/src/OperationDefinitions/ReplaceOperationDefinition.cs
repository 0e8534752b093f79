using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Programs a replacement for the given node and writes the transferable parameters read from
    /// the replaced one.
    /// </summary>
    public class ReplaceOperationDefinition : OperationDefinition
    {
        /// <summary>
        /// The transferable parameters of the replaced node; empty when none were read.
        /// </summary>
        public Dictionary<Node, List<Parameter>> Transferables { get; } = new Dictionary<Node, List<Parameter>>();

        internal override OperationType OperationType => OperationType.Replace;

        internal override OperationName OperationName => OperationName.Replace;

        public ReplaceOperationDefinition(Node node, List<Parameter> transferableParameters) : base(new ReplaceProgrammingStateFactory())
        {
            RequestedNodes = new List<Node> { node };
            if (transferableParameters != null)
            {
                Transferables.Add(node, transferableParameters);
            }
        }

        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            return new ProductProgramming(programContext, log);
        }
    }
}
