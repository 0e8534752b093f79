/*
 * Lets a product id be set after construction and read per request.
 */
using Torronix.Apis.Domain.Products;

namespace Torronix.Apis.ProductCommunication.Adapter.Common.ApciOnline
{
    public interface IProductIdentifiable
    {
        ProductId ProductId { get; set; }
    }
}
