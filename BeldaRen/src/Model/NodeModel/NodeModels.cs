/*
 * Describes a vehicle's electronic setup: CentralNodeModel holds the product identity with VIN and
 * chassis, plus a list of Nodes, each with its own NodeId, product id and Modules of serial and
 * part numbers. No property is initialized, so lists and nested objects stay null unless the JSON
 * supplies them.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.Model.NodeModel
{
    public class CentralNodeModel
    {
        public ProductId ProductId { get; set; }
        /// <summary>
        /// Typed object, so Newtonsoft.Json leaves a token or primitive here rather than a fixed
        /// type.
        /// </summary>
        public object RegistrationNumber { get; set; }
        public string ModelId { get; set; }
        public string CompanyCode { get; set; }
        public DateTime AssemblyDate { get; set; }
        public List<object> Variants { get; set; }
        public List<Node> Nodes { get; set; }
        public List<object> LockedNodes { get; set; }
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

    /// <summary>
    /// This NodeId is separate from the same-shaped classes in the FaultM and DifferentChassis
    /// namespaces, so values must be copied field by field between them.
    /// </summary>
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
        public string SerialNumber { get; set; }
        public int Type { get; set; }
        public string PartNumber { get; set; }
        public string RepresentName { get; set; }
        public string NodeId { get; set; }
        public string NodeRepresentName { get; set; }
        public double labelHeight { get; set; }
        

    }

    public class Node
    {
        public NodeId NodeId { get; set; }
        public List<Module> Modules { get; set; }
        public string NodeTemplateId { get; set; }
        public ProductId ProductId { get; set; }
        public bool IsLocked { get; set; }
        public int PhysicalAddress { get; set; }       
        public object Brand { get; set; }
        public bool IsTea2Node { get; set; }
        public bool IsTea2PlusNode { get; set; }
    }
}
