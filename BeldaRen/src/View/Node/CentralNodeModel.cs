/*
 * Plain property bags describing one vehicle: its product identity (chassis series and number plus
 * VIN), model and company codes, assembly date, and its nodes, each with an identifier, modules,
 * physical address, and lock and TEA2 flags. The classes only nest by reference: CentralNodeClass
 * holds a ProductIdClass, which holds a ChassisIdClass, and each NodeClass holds a NodeIdClass and
 * ModuleClass entries. No member has logic, defaults or checks, so nested objects and lists stay
 * null until assigned.
 */
using System;
using System.Collections.Generic;

namespace BeldaRen.View.Node
{
    public class CentralNodeClass
    {
        public ProductIdClass ProductId { get; set; }
        /// <summary>
        /// Typed as object, so it accepts any value, and readers must inspect or cast it.
        /// </summary>
        public object RegistrationNumber { get; set; }
        public string ModelId { get; set; }
        public string CompanyCode { get; set; }
        /// <summary>
        /// As a value type it reads as DateTime.MinValue when never assigned, not null.
        /// </summary>
        public DateTime AssemblyDate { get; set; }
        public List<object> Variants { get; set; }
        public List<NodeClass> Nodes { get; set; }
        public List<object> LockedNodes { get; set; }
    }

    public class ChassisIdClass
    {
        public string ChassisSeries { get; set; }
        public string ChassisNumber { get; set; }
    }

    public class ProductIdClass
    {
        public ChassisIdClass ChassisId { get; set; }
        public string Vin { get; set; }
    }

    public class NodeIdClass
    {
        public int Protocol { get; set; }
        public string Family { get; set; }
        public string Type { get; set; }
        public string Position { get; set; }
        public string Id { get; set; }
    }

    public class ModuleClass
    {
        public string SerialNumber { get; set; }
        public int Type { get; set; }
        public string PartNumber { get; set; }
    }

    public class NodeClass
    {
        public NodeIdClass NodeId { get; set; }
        public List<ModuleClass> Modules { get; set; }
        public string NodeTemplateId { get; set; }
        /// <summary>
        /// Untyped here, unlike the ProductIdClass used on CentralNodeClass.
        /// </summary>
        public object ProductId { get; set; }
        public bool IsLocked { get; set; }
        public int PhysicalAddress { get; set; }
        public object Brand { get; set; }
        public bool IsTea2Node { get; set; }
        public bool IsTea2PlusNode { get; set; }
    }
}
