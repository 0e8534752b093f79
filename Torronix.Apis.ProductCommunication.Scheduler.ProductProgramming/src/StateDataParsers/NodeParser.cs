/*
 * Converts product nodes between dynamic JSON objects and domain Node instances, in both
 * directions. Reading first checks the shape of nodeId, then builds the id, the module list and
 * the physical address, and combines them into a Node. Whether nodeId carries a family field or a
 * mid field decides which id class is built and which module classes are built. Writing produces
 * nodeId, physicalAddress and a modules array, and adds serialNumber only for hardware modules.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    /// <summary>
    /// Responsible for parsing node to and from JSON
    /// </summary>
    static class NodeParser
    {
        /// <summary>
        /// Parses JSON to Node
        /// </summary>
        /// <param name="jsonNode">The node</param>
        /// <returns>An instance of node</returns>
        internal static Node ParseJsonToNode(dynamic jsonNode)
        {
            // A nodeId with a family field counts as Tea2Plus and one with a mid field as Tea2;
            // any other nodeId is rejected here, before any field is read.
            if (IsNotTea2PlusOrTea2(jsonNode))
            {
                throw new ArgumentException(
                    $"The parameter does not contain a Tea2 or Tea2Plus node. Given value: {jsonNode}", nameof(jsonNode));
            }

            var nodeId = ParseNodeId(jsonNode.nodeId);
            var modules = ParseModules(jsonNode);
            // The explicit cast on the dynamic token is resolved at runtime, so a missing or
            // out-of-range address fails only then.
            var physicalAddress = (ushort) jsonNode.physicalAddress;

            return CreateNode(nodeId, modules, physicalAddress);
        }

        public static NodeId ParseNodeId(dynamic jsonNode)
        {
            // The family check comes first, so a nodeId carrying both family and mid becomes a
            // NodeNameId.
            return IsTea2PlusNodeId(jsonNode)
                ? ParseTea2PlusNodeId(jsonNode)
                : ParseTea2NodeId(jsonNode);
        }

        private static Node CreateNode(dynamic nodeId, IEnumerable<Module> modules, ushort physicalAddress)
        {
            var node = new Node(nodeId)
            {
                PhysicalAddress = physicalAddress
            };

            // Modules are added in the order they appear in the JSON array.
            foreach (var module in modules)
            {
                node.AddModule(module);
            }

            return node;
        }

        private static dynamic IsNotTea2PlusOrTea2(dynamic jsonNode)
        {
            return !(IsTea2PlusNodeId(jsonNode.nodeId) || IsTea2NodeId(jsonNode.nodeId));
        }

        private static dynamic IsTea2PlusNodeId(dynamic jsonNode)
        {
            // Reading an absent property from a JObject through dynamic yields null, so a missing
            // field means false rather than an exception.
            return jsonNode.family != null;
        }

        private static NodeNameId ParseTea2PlusNodeId(dynamic jsonNode)
        {
            return new NodeNameId(
                    jsonNode.family.ToString(),
                    jsonNode.type.ToString(),
                    jsonNode.position.ToString());
        }

        private static dynamic IsTea2NodeId(dynamic jsonNode)
        {
            return jsonNode.mid != null;
        }

        private static MidId ParseTea2NodeId(dynamic jsonNode)
        {
            return new MidId(jsonNode.mid.ToString());
        }

        private static List<Module> ParseModules(dynamic jsonNode)
        {
            var modules = new List<Module>();

            foreach (var jsonModule in jsonNode.modules)
            {
                // Enum.Parse is case-sensitive and throws for a name not defined in ModuleType.
                var type = (ModuleType) Enum.Parse(typeof(ModuleType), jsonModule.type.ToString());

                // Tea2 and Tea2Plus module types get hardware classes that keep the serialNumber,
                // while other types keep only partNumber. The two inner checks are independent, so
                // a nodeId with both family and mid adds two modules for one JSON entry.
                if (type == ModuleType.Tea2 || type == ModuleType.Tea2Plus)
                {
                    if (IsTea2NodeId(jsonNode.nodeId))
                    {
                        modules.Add(new Tea2HardwareModule(
                            type, jsonModule.partNumber.ToString(), jsonModule.serialNumber.ToString(), null));
                    }

                    if (IsTea2PlusNodeId(jsonNode.nodeId))
                    {
                        modules.Add(new Tea2PlusHardwareModule(
                            type, jsonModule.partNumber.ToString(), jsonModule.serialNumber.ToString()));
                    }
                }
                else
                {
                    if (IsTea2NodeId(jsonNode.nodeId))
                    {
                        modules.Add(new Tea2Module(
                            type, jsonModule.partNumber.ToString(), null));
                    }

                    if (IsTea2PlusNodeId(jsonNode.nodeId))
                    {
                        modules.Add(new Tea2PlusModule(
                            type, jsonModule.partNumber.ToString()));
                    }
                }
            }

            return modules;
        }

        internal static dynamic ParseNodeToJson(this Node node)
        {
            dynamic serializedNode = new JObject();

            serializedNode.nodeId = ParseNodeIdToJson(node.NodeId);
            serializedNode.physicalAddress = node.PhysicalAddress;
            serializedNode.modules = new JArray();

            foreach (var module in node.Modules)
            {
                dynamic serializedModule = new JObject();
                serializedModule.partNumber = module.PartNumber;
                serializedModule.type = module.Type.ToString();

                // Only hardware modules write serialNumber, which matches the read side, where
                // only hardware module types read it.
                if (module is HardwareModule deserializedModule)
                {
                    serializedModule.serialNumber = deserializedModule.SerialNumber;
                }

                serializedNode.modules.Add(serializedModule);
            }

            return serializedNode;
        }

        internal static dynamic ParseNodeIdToJson(this NodeId nodeId)
        {
            dynamic serializedNodeId = new JObject();

            // Any id that is not a MidId is cast to NodeNameId, and that cast throws
            // InvalidCastException for other NodeId subtypes.
            if (nodeId is MidId deserializedMid)
            {
                serializedNodeId.mid = deserializedMid.ToString();
            }
            else
            {
                var deserializedNodeNameId = (NodeNameId)nodeId;
                // Family, type and position are held as strings but written back as numbers. For
                // example, a JSON family of 3 is read as "3" and written as 3, while non-numeric
                // text or a value beyond the short range, such as "40000", makes short.Parse
                // throw.
                serializedNodeId.family = short.Parse(deserializedNodeNameId.Family);
                serializedNodeId.type = short.Parse(deserializedNodeNameId.Type);
                serializedNodeId.position = short.Parse(deserializedNodeNameId.Position);
            }

            return serializedNodeId;
        }
    }
}
