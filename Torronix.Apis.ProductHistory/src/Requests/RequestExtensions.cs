/*
 * Serializes a node and its chassis identifier into a JSON object by assigning properties on
 * dynamic JObject instances. The node identifier takes one of two shapes chosen by its runtime
 * type, and each module adds its part number, type name and serial number to an array.
 */
using Newtonsoft.Json.Linq;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductHistory.Requests
{
    internal static class RequestExtensions
    {
        public static JObject ToJsonObject(this Node node, ChassisId chassisId)
        {
            dynamic obj = new JObject();
            obj.architecture = node.IsTea2PlusNode ? "TEA2+" : "TEA2";
            obj.nodeId = GetNodeId(node);
            obj.nodeTemplateId = node.NodeTemplateId;
            obj.chassisId = new JObject();
            obj.chassisId.chassisSeries = chassisId.ChassisSeries;
            obj.chassisId.chassisNumber = chassisId.ChassisNumber;
            obj.modules = new JArray();
            foreach (var module in node.Modules)
            {
                dynamic m = new JObject();
                m.partNumber = module.PartNumber;
                m.type = module.Type.ToString();
                m.serialNumber = GetSerialNumber(module);
                obj.modules.Add(m);
            }
            return obj;
        }

        private static JObject GetNodeId(Node node)
        {
            dynamic obj = new JObject();
            if (node.NodeId is NodeNameId nameId)
            {
                // uint.Parse throws when a part is not a non-negative integer; a NodeId of neither
                // type leaves the object empty.
                obj.family = uint.Parse(nameId.Family);
                obj.type = uint.Parse(nameId.Type);
                obj.position = uint.Parse(nameId.Position);
            }
            else if (node.NodeId is MidId midId)
            {
                    obj.mId = uint.Parse(midId.Mid);
            }
            return obj;
        }

        private static string GetSerialNumber(Module module)
        {
            if (module is HardwareModule hw)
                return hw.SerialNumber;
            // Non-hardware modules get an empty serial number, not null.
            return string.Empty;
        }
    }
}
