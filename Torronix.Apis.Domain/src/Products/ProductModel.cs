namespace Torronix.Apis.Domain.Products
{
    /// <summary>
    /// The production model of a product.
    /// </summary>
    public class ProductModel
    {
        public string ProductionNumber { get; set; }
    }
}
