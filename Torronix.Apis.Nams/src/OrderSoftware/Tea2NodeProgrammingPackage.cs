/*
 * Node package that carries software as a dictionary of string references; the constructor stores
 * the given dictionary, not a copy, and the property stays settable after construction.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.OrderSoftware
{
    public class Tea2NodeProgrammingPackage : NodeProgrammingPackage
    {
        /// <summary>
        /// Mapping between node and programming reference (swRef)
        /// </summary>
        public IDictionary<string, string> SoftwarePackageReferences { get; set; }

        public Tea2NodeProgrammingPackage(Node node, IDictionary<string, string> softwarePackageReferences) : base(node)
        {
            SoftwarePackageReferences = softwarePackageReferences;
        }
    }
}
