/*
 * Concrete request built from concrete metadata and payload objects, which it exposes through
 * interface-typed setters.
 */
namespace Torronix.ApciPlus.ApciOnlineStorage
{
    public class Request : IRequest
    {
        /// <summary>
        /// The arguments are stored without checks, so null is accepted.
        /// </summary>
        public Request(MetaData metaData, Payload payload)
        {
            this.MetaData = metaData;
            this.Payload = payload;
        }

        public IMetaData MetaData { get; set; }

        public IPayload Payload { get; set; }
    }
}
