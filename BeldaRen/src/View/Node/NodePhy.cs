/*
 * Shapes for nodes read from the vehicle, parallel to the central node classes but with their own
 * Phy types for identifier, chassis and product id. A PhysicalNodeClass wraps the ResultPhyClass
 * list; each entry nests a NodeIdPhyClass and ProductIdPhyClass and reuses ModuleClass from the
 * central model. Properties carry no logic or defaults.
 */
using System.Collections.Generic;

namespace BeldaRen.View.Node
{
    /// <summary>
    /// The nodes read from the vehicle, as the read task serializes them (its Result list).
    /// </summary>
    public class PhysicalNodeClass
    {
        public List<ResultPhyClass> Result { get; set; }
    }

    public class NodeIdPhyClass
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    public class ChassisIdPhyClass
    {
        public string ChassisSeries { get; set; }
        public string ChassisNumber { get; set; }
    }

    public class ProductIdPhyClass
    {
        public ChassisIdPhyClass ChassisId { get; set; }
        public string Vin { get; set; }
    }

    public class ResultPhyClass
    {
        public NodeIdPhyClass NodeId { get; set; }
        public List<ModuleClass> Modules { get; set; }
        /// <summary>
        /// NodeTemplateId is object here but string in NodeClass, while Brand is the reverse, so
        /// copying between the two shapes needs conversion.
        /// </summary>
        public object NodeTemplateId { get; set; }
        public ProductIdPhyClass ProductId { get; set; }
        public bool IsLocked { get; set; }
        public int PhysicalAddress { get; set; }
        public string Brand { get; set; }
        public bool IsTea2Node { get; set; }
        public bool IsTea2PlusNode { get; set; }
    }
}
