/*
 * Flat copy of request metadata sent with each payload. The internal constructor maps
 * DatabaseVersion to DatabaseRevision and Architecture to Platform, and the parameterless
 * constructor serves deserialization.
 */
using Torronix.Apis.Domain.Products;
using Torronix.ApciPlus.ApciOnlineStorage;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline.Contracts
{
    public class TransportMetaData
    {
        internal TransportMetaData(IMetaData metaData)
        {
            CorrelationId = metaData.CorrelationId;
            ApciVersion = metaData.ApciVersion;
            DatabaseRevision = metaData.DatabaseVersion;
            Locale = metaData.Locale;
            Platform = metaData.Architecture;
        }

        public TransportMetaData() { }

        public string CorrelationId { get; set; }

        public string ApciVersion { get; set; }

        public string DatabaseRevision { get; set; }

        public string Locale { get; set; }

        public string Platform { get; set; }
        /// <summary>
        /// Left unset by the copying constructor; filled only when the client adapter has a product
        /// id.
        /// </summary>
        public ProductId ProductId { get; set; }
    }
}
