/*
 * The NodeProperties flags a Tea2 node request asks for, base properties when none are given.
 */
using Torronix.ApciPlus.Architecture.Commands.NodeRequest;

namespace Torronix.ApciPlus.Tea2
{
    public class NodeRequestProperties : INodeRequestProperties
    {
        public NodeRequestProperties()
        {
            Flags = NodeProperties.BaseProperties;
        }

        public NodeProperties Flags { get; set; }
    }
}
