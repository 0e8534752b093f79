/*
 * Identifies a node by its Mid string, which also serves as the Id, under SAE J1587; a Node
 * holding one reports IsTea2Node.
 */
namespace Torronix.Apis.Domain.Products
{
    public class MidId : NodeId
    {
        public MidId(string mid) : base(mid)
        {
            Mid = mid;
            Protocol = Protocols.SAEJ1587;
        }
        public override Protocols Protocol { get; }
        public string Mid { get; }
    }
}
