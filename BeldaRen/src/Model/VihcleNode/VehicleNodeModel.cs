/*
 * Identity of one vehicle node: a NodeId (protocol, family, type, position, id), the modules
 * fitted with their part and serial numbers, and a ProductId made of chassis series and number
 * plus VIN. Flags mark the node as locked or as a Tea2 or Tea2Plus node. NodeId has the same five
 * fields as SourceNode in the parameter write model.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.VihcleNode
{
    public class VihcleNodeModel
    {
        public NodeId NodeId { get; set; }
        public List<Module> Modules { get; set; }
        /// <summary>
        /// Typed object, so any JSON value, including null, deserializes here unchanged.
        /// </summary>
        public object NodeTemplateId { get; set; }
        public ProductId ProductId { get; set; }
        public bool IsLocked { get; set; }
        public int PhysicalAddress { get; set; }
        public string Brand { get; set; }
        public bool IsTea2Node { get; set; }
        public bool IsTea2PlusNode { get; set; }
    }

    public class NodeId
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    public class Module
    {
        public int Type { get; set; }
        public string PartNumber { get; set; }
        public string SerialNumber { get; set; }
    }

    public class ChassisId
    {
        public string ChassisSeries { get; set; }
        public string ChassisNumber { get; set; }
    }

    public class ProductId
    {
        public ChassisId ChassisId { get; set; }
        public string Vin { get; set; }
    }
}
