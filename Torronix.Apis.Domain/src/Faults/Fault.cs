/*
 * Bundles one fault: the node it came from, a protocol-specific identifier and status, and
 * optional occurrence data that stays null unless passed. ToString labels the node "MID" when
 * NodeId is a MidId and "NodeName" otherwise.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Domain.Faults
{
    public class Fault
    {
        public NodeId NodeId { get; }

        public IFaultIdentifier Identifier { get; }
        public IFaultStatus FaultStatus { get; }
        public IFaultExtendedData FaultExtendedData { get; }

        public Fault(NodeId nodeId, IFaultIdentifier identifier, IFaultStatus faultStatus, IFaultExtendedData faultExtendedData = null)
        {
            NodeId = nodeId;
            Identifier = identifier;
            FaultStatus = faultStatus;
            FaultExtendedData = faultExtendedData;
        }

        public override string ToString()
        {
            var nodeInfo = NodeId is MidId ? "MID" : "NodeName";
            return $"{nodeInfo} {NodeId}, {Identifier}";
        }
    }
}
