/*
 * Converts programming-state domain objects (campaigns, ordered software, product identifiers,
 * parameters, nodes, error reports and operation definitions) into Newtonsoft JObject and JArray
 * trees, each returned as a plain object. The builders nest into one another:
 * BuildOrderSoftwareData combines the parameter, content-reference and software-package builders,
 * and BuildOperationDefinition combines BuildNodes with BuildCampaign for campaign operations.
 * Node and node-id shapes are delegated to NodeParser. The class has no fields, so its methods can
 * be called in any order.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.OperationDefinitions;
using Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.ProgrammingStates;
using Campaign = Torronix.Apis.Nams.GetAvailableCampaigns.Campaign;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    internal class StateCacheJsonSerializer
    {
        /// <summary>
        /// Each campaign becomes {campaignNo, campaignDesc, ops}, and each operation becomes
        /// {kitNo, opNo, opDesc, nodeIds}.
        /// </summary>
        public object BuildCampaign(Campaign campaign)
        {
            dynamic jCampaign = new JObject();
            // A null campaign yields an empty JSON object {} rather than null, so the caller still
            // gets an object to attach.
            if (campaign == null)
            {
                return jCampaign;
            }

            jCampaign.campaignNo = campaign.CampaignNo;
            jCampaign.campaignDesc = campaign.CampaignDescription;
            dynamic jOps = new JArray();
            // CampaignOperations and each operation's NodeIds are enumerated without checks, so
            // both must be non-null. An empty collection produces an empty array.
            foreach (var campaignOperation in campaign.CampaignOperations)
            {
                dynamic jOp = new JObject();
                jOp.kitNo = campaignOperation.KitNo;
                jOp.opNo = campaignOperation.OperationNo;
                jOp.opDesc = campaignOperation.OperationDescription;
                var jNodeIds = new JArray();
                foreach (var nodeId in campaignOperation.NodeIds)
                {
                    jNodeIds.Add(NodeParser.ParseNodeIdToJson(nodeId));
                }

                jOp.nodeIds = jNodeIds;
                jOps.Add(jOp);
            }

            jCampaign.ops = jOps;
            return jCampaign;
        }

        #region SoftwarePackages
        /// <summary>
        /// The result has the shape {jobId, parameters, contentReferences, softwarePackages}.
        /// orderSoftwareData and all three of its collections are dereferenced directly, so none
        /// may be null.
        /// </summary>
        public object BuildOrderSoftwareData(OrderSoftwareData orderSoftwareData)
        {
            dynamic jSoftwarePackageResponse = new JObject();
            jSoftwarePackageResponse.jobId = orderSoftwareData.JobId;
            jSoftwarePackageResponse.parameters = BuildParameters(orderSoftwareData.Parameters);
            jSoftwarePackageResponse.contentReferences = BuildContentReferences(orderSoftwareData.ContentReferences);
            jSoftwarePackageResponse.softwarePackages = BuildSoftwarePackage(orderSoftwareData.SoftwarePackages);

            return jSoftwarePackageResponse;
        }

        /// <summary>
        /// Each package becomes an object with a node key plus one type-specific key. Tea2 packages
        /// get softwarePackageReferences, and Tea2Plus packages get softwarePackageXml. A package
        /// of any other type carries only its node.
        /// </summary>
        private object BuildSoftwarePackage(IEnumerable<NodeProgrammingPackage> nodePackages)
        {
            dynamic softwarePackages = new JArray();
            foreach (var nodePackage in nodePackages)
            {
                dynamic jsonNode = new JObject();
                jsonNode.node = NodeParser.ParseNodeToJson(nodePackage.Node);
                if (nodePackage is Tea2NodeProgrammingPackage tea2NodePackage)
                {
                    dynamic jReferences = new JObject();
                    foreach (var softwarePackageReference in tea2NodePackage.SoftwarePackageReferences)
                        jReferences[softwarePackageReference.Key] = softwarePackageReference.Value;
                    jsonNode.softwarePackageReferences = jReferences;
                }
                else if (nodePackage is Tea2PlusNodeProgrammingPackage tea2PlusNodePackage)
                {
                    jsonNode.softwarePackageXml = tea2PlusNodePackage.SoftwarePackageXml;
                }
                softwarePackages.Add(jsonNode);
            }
            return softwarePackages;
        }

        /// <summary>
        /// Each string is wrapped in its own object, so ["a","b"] becomes
        /// [{contentReference:"a"},{contentReference:"b"}].
        /// </summary>
        private object BuildContentReferences(IEnumerable<string> contentReferences)
        {
            dynamic contentReferencesCollection = new JArray();
            foreach(var reference in contentReferences)
            {
                dynamic jCR = new JObject();
                jCR.contentReference = reference;
                contentReferencesCollection.Add(jCR);
            }

            return contentReferencesCollection;
        }
        #endregion

        #region Product
        internal object BuildProductIdentifier(ProductId productId)
        {
            dynamic jProduct = new JObject();
            // A null product id yields {} without a chassis key, matching the null handling in
            // BuildCampaign.
            if (productId == null)
            {
                return jProduct;
            }

            // The chassis id is stored as its ToString text, not as a number or nested object.
            jProduct.chassis = productId.ChassisId.ToString();
            return jProduct;
        }
        #endregion

        #region Parameters
        public object BuildParameters(IEnumerable<Parameter> parameters)
        {
            var jParameters = new JArray();
            foreach(var parameter in parameters)
            {
                // Each parameter supplies its own JSON through ToJsonObject, so the array's item
                // shape is decided by the Parameter type.
                jParameters.Add(parameter.ToJsonObject());
            }
            return jParameters;
        }
        #endregion

        #region Nodes
        public object BuildNodeIdList(List<NodeId> successfullyProgrammedNodes)
        {
            dynamic jNodes = new JArray();
            foreach (var nodeId in successfullyProgrammedNodes)
            {
                jNodes.Add(NodeParser.ParseNodeIdToJson(nodeId));
            }
            return jNodes;
        }

        /// <summary>
        /// Each dictionary entry becomes {node, parameters}, with the parameter list built by
        /// BuildParameters. Array order follows the dictionary's enumeration order.
        /// </summary>
        public object BuildTransferableParameters(Dictionary<Node, List<Parameter>> transferableParameters)
        {
            dynamic jNodeParametersArray = new JArray();
            foreach (var parametersToNode in transferableParameters)
            {
                dynamic jNodeParameters = new JObject();
                jNodeParameters.node = NodeParser.ParseNodeToJson(parametersToNode.Key);
                jNodeParameters.parameters = BuildParameters(parametersToNode.Value);

                jNodeParametersArray.Add(jNodeParameters);
            }
            return jNodeParametersArray;
        }
        #endregion
        #region Nodes
        /// <summary>
        /// Each report is reduced to severity, message and resultCode. Any other report data is not
        /// written.
        /// </summary>
        public object BuildProgrammingErrorReport(List<ProgrammingErrorReport> programmingErrorReports)
        {
            dynamic jProgrammingErrorReports = new JArray();
            foreach (var programmingErrorReport in programmingErrorReports)
            {
                dynamic jprogrammingErrorReport = new JObject();
                jprogrammingErrorReport.severity = programmingErrorReport.Severity;
                jprogrammingErrorReport.message = programmingErrorReport.Message;
                jprogrammingErrorReport.resultCode = programmingErrorReport.ResultCode;
                jProgrammingErrorReports.Add(jprogrammingErrorReport);
            }
            return jProgrammingErrorReports;
        }
        public object BuildNodes(IEnumerable<Node> nodes)
        {
            dynamic jNodes = new JArray();
            foreach (var node in nodes)
            {
                jNodes.Add(NodeParser.ParseNodeToJson(node));
            }
            return jNodes;
        }
        #endregion


        /// <summary>
        /// The keys isPreloaded and kitNumber are always written. They fall back to false and an
        /// empty string when the definition is not a preload or kit definition, so readers can rely
        /// on those keys being present.
        /// </summary>
        public object BuildOperationDefinition(OperationDefinition operationDefinition)
        {
            dynamic jPayload = new JObject();
            jPayload.operationName = operationDefinition.OperationName;
            jPayload.isRecoverable = operationDefinition.IsRecoverable;
            jPayload.operationId = operationDefinition.OperationId;

            jPayload.isPreloaded = operationDefinition is PreloadOperationDefinition op ? op.IsPreloaded : false;
            jPayload.kitNumber = operationDefinition is KitOperationDefinition kitOp ? kitOp.KitNumber : string.Empty;

            jPayload.requestedNodes = BuildNodes(operationDefinition.RequestedNodes);

            // The campaign is chosen by OperationName, not by runtime type. A definition named
            // Campaign is therefore expected to be a CampaignOperationDefinition, and a null
            // Campaign on it is written as {}.
            if (operationDefinition.OperationName == OperationName.Campaign)
            {
                jPayload.campaign = BuildCampaign((operationDefinition as CampaignOperationDefinition).Campaign);
            }
            return jPayload;
        }
    }
}
