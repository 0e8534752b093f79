using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgrammingPackages
{
    /// <summary>
    /// Represents the Clients request for a programming operation on one specific node.
    /// </summary>
    /// <remarks>
    /// This class contains information for a programming operation on one specific node as defined in the tea2 format.
    /// Clients must initiate the operation with information and reference the correct nodes in between the tea2 file and
    /// the hardware layer.
    /// </remarks>
    public class Tea2NodeProgrammingPackage : NodeProgrammingPackage
    {
        /// <summary>
        /// Gets or sets the transferables.
        /// </summary>
        public List<Parameter> Transferables { get; set; } = new List<Parameter>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Tea2NodeProgrammingPackage"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="softwarePackageReferences">The unpackaged data.</param>
        public Tea2NodeProgrammingPackage(Node node, IDictionary<string,string> softwarePackageReferences) : base(node)
        {
            // The dictionary is kept by reference and can be replaced through the setter.
            this.SoftwarePackageReferences = softwarePackageReferences;
        }

        /// <summary>
        /// Gets or sets the software name references.
        /// </summary>
        /// <value>
        /// The software name references.
        /// </value>
        public IDictionary<string, string> SoftwarePackageReferences { get; set; }
    }
}
