/*
 * Names an ISO 15765 node by family, type and position and builds its Id as
 * "(family.type.position)". With the default position, ("A", "B") gives "(A.B.0)", and a Node
 * using this id reports IsTea2PlusNode.
 */
namespace Torronix.Apis.Domain.Products
{
    public class NodeNameId : NodeId
    {
        public NodeNameId(string family, string type, string position = "0") :
                                     base(
                                         "(" + family + "." + type + "." + position + ")")
        {
            Protocol = Protocols.ISO15765;
            Family = family;
            Type = type;
            Position = position;
        }

        public override Protocols Protocol { get; }
        public string Family { get; }
        public string Type { get; }
        public string Position { get; }
    }
}
