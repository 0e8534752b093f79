/*
 * Converts dynamic JSON state-cache data into node programming packages and node lists, using
 * NodeParser to build each node.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.OrderSoftware;

namespace Torronix.Apis.ProductCommunication.Scheduler.ProductProgramming.StateDataParsers
{
    internal partial class StateCacheJsonDeserializer
    {
        public IEnumerable<NodeProgrammingPackage> GetSoftwarePackages(dynamic softwarePackages)
        {
            var submittedPackages = new List<NodeProgrammingPackage>();
            
            // An element can yield zero, one or two packages, because the two checks below are
            // independent; an element with neither property is skipped.
            foreach (var p in softwarePackages)
            {
                if (p["softwarePackageReferences"] != null)
                {
                    // The references are turned back into JSON text and deserialized as a
                    // string-to-string dictionary.
                    var tea2Package = new Tea2NodeProgrammingPackage(
                        NodeParser.ParseJsonToNode(p.node),
                        JsonConvert.DeserializeObject<Dictionary<string, string>>(p["softwarePackageReferences"].ToString()));

                    submittedPackages.Add(tea2Package);
                }

                // If an element has both properties, its node is parsed again and a second package
                // is added.
                if (p["softwarePackageXml"] != null)
                {
                    var tea2PlusPackage = new Tea2PlusNodeProgrammingPackage(
                        NodeParser.ParseJsonToNode(p.node),
                        p["softwarePackageXml"].ToString());

                    submittedPackages.Add(tea2PlusPackage);
                }
            }

            return submittedPackages;
        }

        public List<Node> GetNodes(dynamic jsonResponseObject)
        {
            var nodes = new List<Node>();
            // Nodes keep the input order, and an empty input gives an empty list.
            foreach (var elm in jsonResponseObject)
            {
                nodes.Add(NodeParser.ParseJsonToNode(elm));
            }

            return nodes;
        }
    }
}
