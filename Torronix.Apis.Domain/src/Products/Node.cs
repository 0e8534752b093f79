/*
 * One node of a product, identified by its NodeId and holding an ordered list of modules that only
 * AddModule can grow. Equality and hashing use the NodeId alone, so the settable properties can
 * change without moving a node within a set or dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torronix.Apis.Domain.Products
{
    public class Node
    {
        private readonly List<Module> modules;

        public NodeId NodeId { get; }
        /// <summary>
        /// Each read wraps the live list, so modules added later also show through a view returned
        /// earlier.
        /// </summary>
        public IReadOnlyList<Module> Modules => new ReadOnlyCollection<Module>(modules);

        public IReadOnlyList<Module> GetModulesByType(params ModuleType[] type)
        {
           // Returns a snapshot of the matching modules in insertion order; called with no types,
           // it returns an empty list.
           return new ReadOnlyCollection<Module>(modules.Where(module => type.Contains(module.Type)).ToList());
        }   

        public string NodeTemplateId { get; set; }
        public ProductId ProductId { get; set; }
        public bool IsLocked { get; set; }
        public ushort PhysicalAddress { get; set; }
        public string Brand { get; set; }
        public Node(NodeId nodeId)
        {
            NodeId = nodeId;
            modules = new List<Module>();
        }

        public void AddModule(Module module)
        {
            modules.Add(module);
        }

        public bool IsTea2Node => NodeId.Protocol == Protocols.SAEJ1587;
        public bool IsTea2PlusNode => NodeId.Protocol == Protocols.ISO15765;

        public override string ToString()
        {
            return NodeId.ToString();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Node;
            return other != null && NodeId.Equals(other.NodeId);
        }

        public override int GetHashCode()
        {
            return NodeId.GetHashCode();
        }
    }
}
