/*
 * Gathers a product's descriptive properties together with its variants and nodes, identified by
 * ProductId. Variants and nodes are added only through AddVariant and AddNode and are exposed as
 * read-only views; equality and hashing use ProductId alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Torronix.Apis.Domain.Products
{
    public class Product
    {
        private readonly List<Variant> variants;
        private readonly List<Node> nodes;

        public Product(ProductId productId)
        {
            ProductId = productId;
            variants = new List<Variant>();
            nodes = new List<Node>();
        }
        
        public ProductId ProductId { get; }

        public string RegistrationNumber { get; set; }

        public string ModelId { get; set; }

        public string CompanyCode { get; set; }

        public DateTime? AssemblyDate { get; set; }

        public string SerialNumber { get; set; }

        public string PartNumber { get; set; }

        public string ProductCategoryId { get; set; }

        public ProductModel Model { get; set; }

        /// <summary>
        /// Wraps the live list, so later additions appear in a view returned earlier; Nodes works
        /// the same way.
        /// </summary>
        public IReadOnlyList<Variant> Variants => new ReadOnlyCollection<Variant>(variants);

        public IReadOnlyList<Node> Nodes => new ReadOnlyCollection<Node>(nodes); 

        /// <summary>
        /// List.Add keeps duplicates, so two nodes with the same NodeId can both be present.
        /// </summary>
        public void AddNode(Node node)
        {
            nodes.Add(node);
        }

        public void AddVariant(Variant variant)
        {
            variants.Add(variant);
        }

        /// <summary>
        /// Filters into a new list at call time, so unlike Nodes, this result does not reflect
        /// later locking or additions.
        /// </summary>
        public IReadOnlyCollection<Node> LockedNodes => new ReadOnlyCollection<Node>(Nodes.Where(node => node.IsLocked).ToList());

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", ProductId, ModelId, CompanyCode);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Product;
            return other != null && ProductId.Equals(other.ProductId);
        }

        public override int GetHashCode()
        {
            return ProductId.GetHashCode();
        }
    }
}
