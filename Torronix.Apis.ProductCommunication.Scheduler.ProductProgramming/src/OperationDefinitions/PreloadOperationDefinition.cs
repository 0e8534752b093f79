using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Orders and downloads the update software of the given nodes ahead of programming them.
    /// </summary>
    public class PreloadOperationDefinition : OperationDefinition
    {
        /// <summary>
        /// Set once the software is downloaded.
        /// </summary>
        public bool IsPreloaded { get; set; }

        internal override OperationType OperationType => OperationType.Update;

        internal override OperationName OperationName => OperationName.Preload;

        public PreloadOperationDefinition(List<Node> nodes) : base(new PreloadProgrammingStateFactory())
        {
            RequestedNodes = nodes;
        }

        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            return new PreloadedProductProgramming(programContext, log);
        }
    }
}
