/*
 * Package carrying its software as one XML string, picked when SoftwarePackageXml appears.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public class Tea2PlusNodeProgrammingPackage : NodeProgrammingPackage
    {
        public string SoftwarePackageXml { get; set; }
    }
}
