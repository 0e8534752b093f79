/*
 * JSON envelope for both directions, holding the metadata and raw payload bytes; the public
 * parameterless constructor lets Json.NET rebuild replies.
 */
using Torronix.Apis.Domain.Products;
using Torronix.ApciPlus.ApciOnlineStorage;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline.Contracts
{
    public class TransferObject
    {
        internal TransferObject(TransportMetaData metaData, byte[] data)
        {
            MetaData = metaData;
            Data = data;
        }

        public TransferObject() { }

        public TransportMetaData MetaData { get; set; }

        public byte[] Data { get; set; }
    }
}
