/*
 * Wraps each NAMS call for a product with entry, exit and timing trace lines and converts NAMS
 * client failures into ClientServicesException. Each method logs Entering and the
 * LR_EXT_NAMS_START rule, then awaits the matching INams method with its arguments unchanged. A
 * finally block logs LR_EXT_NAMS_FINISH and Leaving, so both pairs appear whether the call
 * succeeds or throws. Only NamsClientException is caught and wrapped; any other exception reaches
 * the caller as it was thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams;
using Torronix.Apis.Nams.Exceptions;
using Torronix.Apis.Nams.OrderSoftware;
using Torronix.Apis.Nams.ProductConfiguration;

namespace Torronix.Apis.ClientServices
{
    /// <summary>
    /// Internal; ProductServicesFactory in the same project creates it around a NamsClient.
    /// </summary>
    internal class ProductServices : IProductServices
    {
        private readonly INams nams;
        private readonly ILog logger;

        internal ProductServices(INams nams, ILog logger)
        {
            this.nams = nams ?? throw new ArgumentNullException(nameof(nams));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Optional-parameter defaults are bound at the call site from the static type, so callers
        /// using IProductServices get the interface's default; both the interface and this class
        /// use All.
        /// </summary>
        public async Task<Product> GetProduct(ChassisId chassisId, ContentFilterType contentFilter = ContentFilterType.All)
        {
            try
            {
                logger.Trace("Entering");
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_START}] ProductServices.GetProduct for chassis id {chassisId}");
                return await nams.GetProductConfiguration(chassisId, contentFilter);
            }
            catch(NamsClientException ex)
            {
                logger.Error($"Unable to retrieve product {chassisId} from central systems. {ex}");
                throw new ClientServicesException($"Unable to retrieve product data for {chassisId} from central systems. See inner exception for more details.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_FINISH}] ProductServices.GetProduct");
                logger.Trace("Leaving");
            }
        }

        public async Task<bool> ReportParameterChanges(List<Parameter> parameters, Product product)
        {
            try
            {
                logger.Trace("Entering");
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_START}] ProductServices.ReportParameterChanges for product {product}");
                return await nams.ReportParameterChanges(parameters, product);
            }
            catch(NamsClientException ex)
            {
                // The log lists only each parameter's ParameterCode, joined with commas, followed
                // by the exception text; for example, codes A and B give "A, B".
                logger.Error($"Unable to report parameter changes to central systems. Product {product}, parameters {string.Join(", ", parameters.Select(parameter => parameter.ParameterCode).ToList())} {ex}");
                throw new ClientServicesException("Unable to report parameters changes to central systems. See inner exception for details.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_FINISH}] ProductServices.ReportParameterChanges");
                logger.Trace("Leaving");
            }
        }

        public async Task<OrderSoftwareResponse> OrderSoftware(Operation operation, Product product, List<Node> nodes, string jobId)
        {
            try
            {
                logger.Trace("Entering");
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_START}] ProductServices.OrderSoftware for product {product}, operation {operation}");
                return await nams.OrderSoftware(operation, product, nodes, jobId);
            }
            catch(NamsClientException ex)
            {
                logger.Error($"Unable to order software for operation {operation}, product {product}. Details: {ex}");
                throw new ClientServicesException($"Unable to order software for operation {operation}, product {product}. See inner exception for details.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_FINISH}] ProductServices.OrderSoftware");
                logger.Trace("Leaving");
            }
        }

        /// <summary>
        /// reportedNodes defaults to null and is forwarded as is, so what a null list means is
        /// decided by the INams implementation.
        /// </summary>
        public async Task ReportProgrammingChanges(Nams.ReportProgrammingChanges.ProgrammingStatus status, Product product, List<Node> reportedNodes = null)
        {
            try
            {
                logger.Trace("Entering");
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_START}] ProductServices.ReportProgrammingChanges for product {product}, status {status}");
                await nams.ReportProgrammingChanges(status, product, reportedNodes);
            }
            catch(NamsClientException ex)
            {
                // Unlike the other catch blocks, this log line omits the exception text; the
                // details reach the caller only through the inner exception.
                logger.Error($"Unable to report programming changes for {status} and product {product}");
                throw new ClientServicesException($"Unable to report programming changes for {status} and product {product}. See inner exception for details.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_FINISH}] ProductServices.ReportProgrammingChanges");
                logger.Trace("Leaving");
            }
        }

        public async Task<Nams.GetAvailableCampaigns.GetAvailableCampaignsResponse> GetAvailableCampaigns(Product product, Nams.GetAvailableCampaigns.UpdateFilter updateFilter)
        {
            try
            {
                logger.Trace("Entering");
                // The filter is interpolated into both the start trace and the failure messages,
                // so its ToString output is what appears in the logs.
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_START}] ProductServices.GetAvailableCampaigns for product {product}, filter {updateFilter}");
                return await nams.GetAvailableCampaigns(product, updateFilter);
            }
            catch(NamsClientException ex)
            {
                logger.Error($"Unable to get available campaigns for product {product} with filter {updateFilter}. Details: {ex}");
                throw new ClientServicesException($"Unable to get available campaigns for product {product} with filter {updateFilter}. See inner exception for details.", ex);
            }
            finally
            {
                logger.Trace($"[{LoggingRules.LR_EXT_NAMS_FINISH}] ProductServices.GetAvailableCampaigns");
                logger.Trace("Leaving");
            }
        }
    }
}
