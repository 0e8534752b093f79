/*
 * Identifies a node by its SA string, which also serves as the Id, under SAE J1939.
 */
namespace Torronix.Apis.Domain.Products
{
    public class J1939Id : NodeId
    {
        public J1939Id(string sa) : base(sa)
        {
            SA = sa;
            Protocol = Protocols.SAEJ1939;
        }
        public override Protocols Protocol { get; }
        public string SA { get; }
    }
}
