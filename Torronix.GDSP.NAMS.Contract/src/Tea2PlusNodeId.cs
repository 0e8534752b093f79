/*
 * Node id given by a NodeName. NodeIdConverter prefers it whenever NodeName appears.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Tea2PlusNodeId : INodeId
    {
        public NodeName NodeName { get; set; }
    }
}
