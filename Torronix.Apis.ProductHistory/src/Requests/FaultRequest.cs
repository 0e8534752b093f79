/*
 * Builds the JSON body and header set for a request about one product, carrying either a list of
 * faults or a list of node identifiers. A caller picks a constructor, then calls ToJson for the
 * body and GetAdditionalHeader for the headers. RequestToJson writes a "faults" array, a "nodes"
 * array, or neither when the list is null or empty. ToJson then wraps that text as UTF-8 bytes
 * under a "payload" property. Fault entries reuse ParseNodeIdToJson for their node, the same
 * conversion the nodes array uses.
 */
using Torronix.Apis.Domain.Faults;
using Torronix.Apis.Domain.Products;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal class FaultRequest
    {
        private const string sender = "CSDK";
        private const string tag = "";
        private const string contentType = "application/json";
        private const string topic = "CSDK";
        private const string jsonVersion = "0.1";
        private readonly string subject;
        /// <summary>
        /// Holds the session id from the constructor and is sent back only as the transaction-id
        /// header.
        /// </summary>
        private readonly string transactionId;

        private readonly List<Fault> faults;
        private readonly Product product;

        private readonly List<NodeId> nodeIds;


        /// <summary>
        /// Leaves nodeIds null, so the request carries only a "faults" array.
        /// </summary>
        public FaultRequest(List<Fault> faults, string sessionId, Product product, string subject)
        {
            this.faults = faults;
            this.product = product;
            this.transactionId = sessionId;
            this.subject = subject;

        }

        /// <summary>
        /// Leaves faults null, so the request carries only a "nodes" array.
        /// </summary>
        public FaultRequest(List<NodeId> nodeIds, string sessionId, Product product, string subject)
        {
            this.nodeIds = nodeIds;
            this.transactionId = sessionId;
            this.product = product;
            this.subject = subject;

        }

        private dynamic BuildFaults()
        {
            var faultsArray = new JArray();
            foreach (var fault in faults)
            {
                faultsArray.Add(BuildFault(fault));
            }

            return faultsArray;
        }

        private dynamic BuildNodes()
        {
            var nodesArray = new JArray();
            foreach (var nodeId in nodeIds)
            {
                nodesArray.Add(ParseNodeIdToJson(nodeId));
            }

            return nodesArray;
        }

        /// <summary>
        /// Each fault becomes an object with identifier, nodeIdentification, optional extendedData
        /// and status, in that order.
        /// </summary>
        private dynamic BuildFault(Fault fault)
        {
            dynamic data = new JObject();
            data.identifier = GetIdentifierToJson(fault.Identifier);
            data.nodeIdentification = ParseNodeIdToJson(fault.NodeId);
            // A null value leaves the extendedData key out entirely rather than writing a JSON
            // null.
            if (fault.FaultExtendedData != null)
                data.extendedData = GetExtendedDataToJson(fault.FaultExtendedData);

            data.status = GetStatusToJson(fault.FaultStatus);

            return data;
        }

        private dynamic GetStatusToJson(IFaultStatus faultStatus)
        {
            dynamic status = new JObject();

            status.torronixStatus = GetTorronixFaultStatus(faultStatus);

            // Only Tea2Plus statuses add statusByte, written as a string next to the shared status
            // text.
            if (faultStatus is Tea2PlusFaultStatus tea2PlusFaultStatus)
            {
                status.statusByte = tea2PlusFaultStatus.StatusByte.ToString();
            }

            return status;
        }

        private dynamic GetExtendedDataToJson(IFaultExtendedData faultExtendedData)
        {
            dynamic extendedData = new JObject();
            extendedData.occurenceCount = faultExtendedData.OccurenceCount;
            extendedData.firstOccurence = faultExtendedData.FirstOccurence;
            extendedData.lastOccurence = faultExtendedData.LastOccurence;

            return extendedData;
        }

        /// <summary>
        /// The two type checks run independently, and an identifier matching neither yields an
        /// empty object.
        /// </summary>
        private dynamic GetIdentifierToJson(IFaultIdentifier identifier)
        {
            dynamic faultIdentifier = new JObject();
          
            if (identifier is Tea2FaultIdentifier faultTea2FaultIdentifier)
            {
                faultIdentifier.type = faultTea2FaultIdentifier.Type.ToString();
                faultIdentifier.identifier = faultTea2FaultIdentifier.Identifier;
                faultIdentifier.fmi = faultTea2FaultIdentifier.Fmi;
            }

            if (identifier is Tea2PlusFaultIdentifier faultTea2PlusFaultIdentifier)
            {
                faultIdentifier.failureComponentIdentifierDisplayValue = faultTea2PlusFaultIdentifier.FailureComponentIdentifierDisplayValue;
                faultIdentifier.failureTypeByte = faultTea2PlusFaultIdentifier.FailureTypeByte;
            }

            return faultIdentifier;
        }


        internal string ToJson()
        {
            // The request object is serialized to text first and then wrapped, so the body holds
            // the request as encoded bytes rather than as nested JSON.
            var requestPayload = RequestToJson();
            return GetPayloadJson(requestPayload);

        }
        internal string RequestToJson()
        {
            dynamic request = new JObject();

            // With both lists null or empty the request serializes as an empty object.
            if (faults != null && faults.Any())
            {
                request.faults = BuildFaults();
            }

            if (nodeIds != null && nodeIds.Any())
            {
                request.nodes = BuildNodes();
            }


            return request.ToString();
        }

        private string GetPayloadJson(string payloadJson)
        {
            dynamic payload = new JObject();
            // Newtonsoft writes a byte array as a base64 string, so the payload property carries
            // the request text base64-encoded.
            payload.payload = Encoding.UTF8.GetBytes(payloadJson);

            return payload.ToString();

        }

        internal Dictionary<string, string> GetAdditionalHeader()
        {
            // The reference header is the product's chassis id, while subject and transaction id
            // come from the constructor.
            return new Dictionary<string, string> {
                { "x-gdsp-cds-topic", topic},
                { "x-gdsp-cds-subject", subject},
                { "x-gdsp-cds-reference", product.ProductId.ChassisId.ToString()},
                { "x-gdsp-cds-tags", tag },
                { "x-gdsp-cds-content-type", contentType},
                { "x-gdsp-cds-version", jsonVersion},
                { "x-gdsp-cds-sender", sender},
                { "x-gdsp-cds-transaction-id", transactionId}
            };
        }


        internal dynamic ParseNodeIdToJson(NodeId nodeId)
        {
            dynamic data = new JObject();
            // A MidId is written as its ToString under "mid"; any other NodeId is cast to
            // NodeNameId, and a different subtype throws InvalidCastException.
            if (nodeId is MidId)
            {
                data.mid = nodeId.ToString();
            }
            else
            {
                var nameIdNode = (NodeNameId)nodeId;
                // Family, type and position must be numeric strings within the short range, so a
                // value such as "40000" throws OverflowException and "A1" throws FormatException.
                data.family = short.Parse(nameIdNode.Family);
                data.type = short.Parse(nameIdNode.Type);
                data.position = short.Parse(nameIdNode.Position);
            }

            return data;
        }

        private string GetTorronixFaultStatus(IFaultStatus faultStatus)
        {
            // The checks run in order, so a status reporting both active and inactive maps to
            // "Active".
            if (faultStatus.IsActive)
            {
                return "Active";
            }
            if (faultStatus.IsInactive)
            {
                return "Inactive";
            }

            // The healed and verified states are checked only for Tea2Plus statuses that are
            // neither active nor inactive; everything else falls through to "Undefined".
            if (faultStatus is Tea2PlusFaultStatus tea2PlusFaultStatus)
            {
                if (tea2PlusFaultStatus.IsInactiveHealed)
                {
                    return "InactiveHealed";
                }
                if (tea2PlusFaultStatus.IsVerifiedOk)
                {
                    return "VerifiedOk";
                }
            }

            return "Undefined";
        }
    }
}
