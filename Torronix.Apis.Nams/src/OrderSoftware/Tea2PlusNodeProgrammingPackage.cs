/*
 * Node package that carries its software as a single XML string, fixed at construction because the
 * property has no setter.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.OrderSoftware
{
    public class Tea2PlusNodeProgrammingPackage : NodeProgrammingPackage
    {
        public string SoftwarePackageXml { get; }

        public Tea2PlusNodeProgrammingPackage(Node node, string  softwarePackageXml) : base(node)
        {
            SoftwarePackageXml = softwarePackageXml;
        }
    }
}
