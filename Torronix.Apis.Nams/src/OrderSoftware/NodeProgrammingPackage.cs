/*
 * Base for per-node software packages; the target Node is set once at construction and is
 * read-only afterwards.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.Nams.OrderSoftware
{
    public abstract class NodeProgrammingPackage
    {
        public Node Node { get; }

        protected NodeProgrammingPackage(Node node)
        {
            Node = node;
        }
    }
}
