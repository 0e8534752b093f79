using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using System;
using System.Collections.Generic;
using System.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    internal partial class StateCacheJsonDeserializer
    {
        /// <summary>
        /// Deserialize a operationDefinition to OperationDefinition
        /// </summary>
        /// <param name="operationDefinition"></param>
        /// <returns> OperationDefinition object>"</returns>
        public OperationDefinition GetOperationDefinition(dynamic operationDefinition)
        {
            OperationDefinition operation = null;
            if (operationDefinition == null)
                return operation;
            // The name is matched ignoring case, so "campaign" and "Campaign" both parse; a name
            // that is not an OperationName member makes Enum.Parse throw.
            var operationName = (OperationName)Enum.Parse(typeof(OperationName), operationDefinition.operationName.ToString(), true);
            // The dynamic value is converted to bool here, so a missing or null isRecoverable
            // fails at run time instead of defaulting to false.
            bool isRecoverable = operationDefinition.isRecoverable;
            // Nodes are read for every operation type, even though the accessory kit does not use
            // them.
            List<Node> nodes = GetNodes(operationDefinition.requestedNodes);

            switch (operationName)
            {
                case OperationName.Campaign:
                    var campaign = GetCampaign(operationDefinition.campaign);
                    operation = new CampaignOperationDefinition(campaign, nodes, isRecoverable);
                    break;
                case OperationName.Update:
                    operation = new UpdateOperationDefinition(nodes, isRecoverable);
                    break;
                case OperationName.Preload:
                    operation = new PreloadOperationDefinition(nodes);
                    var preloadOperation = operation as PreloadOperationDefinition;
                    preloadOperation.IsPreloaded = operationDefinition.isPreloaded;
                    break;
                case OperationName.Recovery:
                    operation = new RecoveryOperationDefinition(nodes);
                    break;
                case OperationName.Replace:
                    // Only the first requested node is kept; an empty node list gives a null node.
                    operation = new ReplaceOperationDefinition(nodes.FirstOrDefault(), null);
                    break;
                case OperationName.AccessoryKit:
                    operation = new KitOperationDefinition(operationDefinition.kitNumber);
                    break;
                default:
                    break;
            }
           // The identifier is set after construction so every operation type restores it the same
           // way.
           operation.OperationId =  operationDefinition.operationId;
            return operation;
        }

        /// <summary>
        /// Reads the operation definition and product of every cached state; a state that could not
        /// be read or parsed gives an entry holding the error instead.
        /// </summary>
        /// <param name="cachedStates">The cached states, unreadable ones holding only "errorMessage".</param>
        /// <returns>One entry per cached state, in input order.</returns>
        public List<CachedOperationDefinition> ListCachedOperationDefinitions(List<dynamic> cachedStates)
        {
            var cachedOperationDefinitions = new List<CachedOperationDefinition>();
            foreach (var cachedState in cachedStates)
            {
                try
                {
                    if (cachedState.errorMessage != null)
                    {
                        cachedOperationDefinitions.Add(new CachedOperationDefinition(new Exception(cachedState.errorMessage.ToString())));
                        continue;
                    }

                    OperationDefinition operation = GetOperationDefinition(cachedState.operationDefinition);
                    ProductId productId = GetProductIdentifier(cachedState.productIdentifier);
                    cachedOperationDefinitions.Add(new CachedOperationDefinition(operation, productId));
                }
                catch (Exception e)
                {
                    cachedOperationDefinitions.Add(new CachedOperationDefinition(e));
                }
            }

            return cachedOperationDefinitions;
        }
    }
}
