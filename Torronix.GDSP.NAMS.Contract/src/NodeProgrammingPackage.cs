/*
 * Abstract package tied to one node. JSON needs NodeProgrammingPackageConverter to pick a subtype.
 */
namespace Torronix.GDSP.NAMS.Contract
{
    public abstract class NodeProgrammingPackage
    {
        public Node Node { get; set; }
    }
}
