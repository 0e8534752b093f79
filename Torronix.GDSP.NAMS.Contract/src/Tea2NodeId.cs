/*
 * Node id given by one integer Mid, chosen when Mid appears without NodeName.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Tea2NodeId : INodeId
    {
        public int Mid { get; set; }
    }
}
