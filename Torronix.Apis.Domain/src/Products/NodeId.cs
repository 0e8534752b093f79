/*
 * Abstract identity for a node: each subclass fixes the Protocol, and the id text is what ToString
 * shows.
 */
namespace Torronix.Apis.Domain.Products
{
    public abstract class NodeId
    {
        public abstract Protocols Protocol { get; }

        protected NodeId(string id)
        {
            Id = id;
        }
        public string Id { get; }

        public override bool Equals(object obj)
        {
            var other = obj as NodeId;
            if (other == null)
            {
                return false;
            }

            // Equality needs both the text and the protocol to match, while the hash uses only the
            // text, so equal ids always hash alike.
            return Id == other.Id && Protocol == other.Protocol;
        }

        public override int GetHashCode()
        {
            if (Id == null)
            {
                return 0;
            }

            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
