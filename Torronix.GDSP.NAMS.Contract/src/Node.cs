/*
 * A node with its modules and id. The converters choose each module's subtype and the id's
 * implementation from the JSON properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Torronix.GDSP.NAMS.Contract.Converters;

namespace Torronix.GDSP.NAMS.Contract
{
    public class Node
    {
        public string NodeTemplateId { get; set; }
        [JsonConverter(typeof(ModuleConverter))]
        public List<Module> Modules { get; set; }
        [JsonConverter(typeof(NodeIdConverter))]
        public INodeId NodeId { get; set; }
    }
}
