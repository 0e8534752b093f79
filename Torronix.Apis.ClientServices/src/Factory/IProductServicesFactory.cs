/*
 * Declares the contract for producing the two client-facing services: one for product data and one
 * for product history reporting.
 */
namespace Torronix.Apis.ClientServices.Factory
{
    using Torronix.Apis.ClientServices.Factory;
    using Torronix.Apis.Configuration;
    using Torronix.Apis.Logging;

    public interface IProductServicesFactory
    {
        IProductServices CreateProductServices();
        IProductHistoryService CreateProductHistoryService();
    }
}
