using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.ProgrammingPackages
{
    /// <summary>
    /// Represents the Clients request for a programming operation on one specific node.
    /// </summary>
    /// <remarks>
    /// This class contains information for a programming operation on one specific node as defined in the tea2Plus format.
    /// Clients must initiate the operation with information and reference the correct node in between the
    /// tea2Plus package and the hardware layer.
    /// </remarks>
    public class Tea2PlusNodeProgrammingPackage : NodeProgrammingPackage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Tea2PlusNodeProgrammingPackage"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="softwarePackageXml">Software package content XML string based on the tea2Plus mapping on that node.</param>
        public Tea2PlusNodeProgrammingPackage(Node node, string softwarePackageXml) : base(node)
        {
            // The XML is kept as a raw string and is not parsed here.
            this.SoftwarePackageXml = softwarePackageXml;
        }
        
        /// <summary>
        /// Gets teh content of the Tea2Plus package.
        /// </summary>
        /// <value>Content of the Tea2Plus package.</value>
        public string SoftwarePackageXml { get; }
    }
}
