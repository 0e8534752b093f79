/*
 * Client contract for the remote service: GetProductConfiguration reads a product by chassis id
 * and returns a Product, and that Product is what the other methods take to report parameter or
 * programming changes, order software and list campaigns.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.ProductConfiguration;
using Torronix.Apis.Nams.ReportProgrammingChanges;

namespace Torronix.Apis.Nams
{
    public interface INams
    {
        /// <summary>
        /// By default only General and Nodes content is asked for, the same value as
        /// ContentFilterType.Software.
        /// </summary>
        Task<Product> GetProductConfiguration(ChassisId chassisId, ContentFilterType contentFilterType = ContentFilterType.General | ContentFilterType.Nodes);
        Task<bool> ReportParameterChanges(List<Parameter> parameters, Product product);
        Task<OrderSoftwareResponse> OrderSoftware(Operation operation, Product product, List<Node> nodes, string jobId); //jobId: has to be unique when replacing ecu
        Task ReportProgrammingChanges(ProgrammingStatus status, Product product, List<Node> reportedNodes);
        Task<GetAvailableCampaignsResponse> GetAvailableCampaigns(Product product, UpdateFilter updateFilter);
    }
}
