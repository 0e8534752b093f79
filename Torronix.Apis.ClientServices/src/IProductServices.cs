/*
 * Declares the product data operations: fetching a product by chassis id, reporting parameter
 * changes, ordering software, reporting programming changes and querying available campaigns for a
 * product.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.ProductConfiguration;
using Torronix.Apis.Nams.ReportProgrammingChanges;

namespace Torronix.Apis.ClientServices
{
    public interface IProductServices
    {
        /// <summary>
        /// Callers that omit the filter get ContentFilterType.All.
        /// </summary>
        Task<Product> GetProduct(ChassisId chassisId, ContentFilterType contentFilter = ContentFilterType.All);
        Task<bool> ReportParameterChanges(List<Parameter> parameters, Product product);
        Task<OrderSoftwareResponse> OrderSoftware(Operation operation, Product product, List<Node> nodes, string jobId);
        /// <summary>
        /// reportedNodes may be left out, in which case null is passed on.
        /// </summary>
        Task ReportProgrammingChanges(ProgrammingStatus status, Product product, List<Node> reportedNodes = null);
        Task<GetAvailableCampaignsResponse> GetAvailableCampaigns(Product product, UpdateFilter updateFilter);
    }
}
