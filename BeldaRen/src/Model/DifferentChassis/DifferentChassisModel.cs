/*
 * Describes one node with its chassis and product identity. DifferentChassisModel and ProductId
 * create their nested objects up front, so ProductId.ChassisId is non-null after construction,
 * while NodeId and Modules start null.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.DifferentChassis
{
    public class NodeId
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// Holds only serial number, type and part number, fewer fields than the Module in NodeModel.
    /// </summary>
    public class Module
    {
        public string SerialNumber { get; set; }
        public int Type { get; set; }
        public string PartNumber { get; set; }
    }

    public class ChassisId
    {
        public string ChassisSeries { get; set; }
        public string ChassisNumber { get; set; }
    }

    public class ProductId
    {
        public string Vin { get; set; }
        public ChassisId ChassisId { get; set; } = new ChassisId();
    
    }

    public class DifferentChassisModel
    {
        public NodeId NodeId { get; set; }
        public List<Module> Modules { get; set; }
        /// <summary>
        /// Typed object here and Brand is a string, whereas Node in NodeModel uses a string and an
        /// object respectively.
        /// </summary>
        public object NodeTemplateId { get; set; }
        public ProductId ProductId { get; set; } = new ProductId();

        public bool IsLocked { get; set; }
        public int PhysicalAddress { get; set; }
        public string Brand { get; set; }
        public bool IsTea2Node { get; set; }
        public bool IsTea2PlusNode { get; set; }
        public string Name { get; set; }
    }
}
