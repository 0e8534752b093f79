/*
 * Describes a campaign programming operation. It keeps the campaign and the requested nodes, and
 * uses the isRecoverable flag to pick both the state factory and the programming class. The
 * campaign number is the only parameter sent with the software order.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates.FlowFactories;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions
{
    /// <summary>
    /// Runs a campaign on the given nodes; the campaign number is sent with the software order.
    /// </summary>
    public class CampaignOperationDefinition : OperationDefinition
    {
        public Campaign Campaign { get; }

        internal override OperationType OperationType => OperationType.Campaign;

        internal override OperationName OperationName => OperationName.Campaign;

        /// <summary>
        /// The factory is chosen from the argument because the base constructor runs before
        /// IsRecoverable is assigned.
        /// </summary>
        public CampaignOperationDefinition(Campaign campaign, List<Node> nodes, bool isRecoverable)
            : base(isRecoverable ? (IStateFactory)new ProgrammingWithRecoveryStateFactory() : new ProgrammingWithoutRecoveryStateFactory())
        {
            Campaign = campaign;
            RequestedNodes = nodes;
            IsRecoverable = isRecoverable;
        }

        internal override Dictionary<string, string> GetOperationParams()
        {
            // A null campaign still produces the CampaignNo key, with a null value.
            return new Dictionary<string, string> { { "CampaignNo", Campaign?.CampaignNo } };
        }

        internal override IProductProgramming GetProductProgramming(ILog log, ProgrammingStateContext programContext)
        {
            // Reads the same flag that chose the factory in the constructor, so the programming
            // class and the state flow stay matched.
            return IsRecoverable ? (IProductProgramming)new ProductProgrammingWithRecovery(programContext, log) : new ProductProgramming(programContext, log);
        }
    }
}
