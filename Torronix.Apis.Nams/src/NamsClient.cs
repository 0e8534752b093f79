/*
 * Sends five operations to the versioned EmbeddedSoftware service through the Ping Access gateway.
 * Each public method builds a client-side request, whose base constructor stamps a header with the
 * device id read at call time. SerializeRequest maps that request with AutoMapper to the server
 * contract type and writes JSON, the gateway posts it to NamsPath plus the operation name, and
 * DeserializeResponse reads the JSON reply into the server contract and maps it back. The mapper,
 * gateway, logger and device id reader are set once in the constructor and shared by all calls.
 * Most methods wrap failures with ToNamsClientException, while ReportParameterChanges returns
 * false instead.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Torronix.Apis.Nams.GetAvailableCampaigns;
using Torronix.Apis.Nams.OrderSoftware;
using System.Linq;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams.ProductConfiguration;
using Torronix.Apis.Nams.ReportParameterChanges;
using Torronix.Apis.Nams.ReportProgrammingChanges;
using Torronix.Apis.Nams.Parsers;
using Torronix.Apis.Security;
using Torronix.Apis.ServicesGateway;
using AutoMapper;

namespace Torronix.Apis.Nams
{
    internal class NamsClient : INams
    {
        private const int VersionNumber = 3;
        /// <summary>
        /// Resolves to "map/nams/v3/api/EmbeddedSoftware"; each method appends "/" and an operation
        /// name, so changing VersionNumber moves every call.
        /// </summary>
        private static readonly string NamsPath = $"map/nams/v{VersionNumber}/api/EmbeddedSoftware";

        private readonly IMapper mapper;
        private readonly IPingAccessGateway pingAccessGateway;
        private readonly ILog logger;
        private readonly IDeviceIdReader deviceIdReader;

        /// <summary>
        /// The three services are required; when no mapper is passed, the shared lazily built
        /// AutoMapperConfiguration.Mapper is used.
        /// </summary>
        internal NamsClient(IPingAccessGateway pingAccessGateway, ILog logger, IDeviceIdReader deviceIdReader,
            IMapper mapper = null)
        {
            this.pingAccessGateway = pingAccessGateway ?? throw new ArgumentNullException(nameof(pingAccessGateway));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.deviceIdReader = deviceIdReader ?? throw new ArgumentNullException(nameof(deviceIdReader));
            this.mapper = mapper ?? AutoMapperConfiguration.Mapper;
        }

        /// <summary>
        /// The default filter combines the General and Nodes flags. Only Product from the reply is
        /// returned; its header and Result are dropped.
        /// </summary>
        public async System.Threading.Tasks.Task<Product> GetProductConfiguration(ChassisId chassisId, ProductConfiguration.ContentFilterType contentFilterType = ProductConfiguration.ContentFilterType.General | ProductConfiguration.ContentFilterType.Nodes)
        {
            logger.Debug($"Get product config for chassis {chassisId} and content filter '{contentFilterType}'");

            try
            {
                // The device id is read again on every call, so the header carries the value
                // current at call time.
                ProductConfigurationRequest productConfigurationRequest = new ProductConfigurationRequest(this.deviceIdReader.GetDeviceId())
                {
                    ChassisId = chassisId,
                    ContentFilter = contentFilterType,
                };
                // The request is mapped to the contract type before serializing, so a mapping
                // failure surfaces here, before anything is posted.
                PingAccessResponse response = await pingAccessGateway.PostAsync(new PingAccessRequest(NamsPath + "/GetProductConfiguration", SerializeRequest<ProductConfigurationRequest, GDSP.NAMS.Contract.ProductConfiguration.ProductConfigurationRequest>(productConfigurationRequest)));
                logger.Debug($"Received response from NAMS via Ping Access gateway {response.Content}");
                var responseObject = DeserializeResponse<GDSP.NAMS.Contract.ProductConfiguration.ProductConfigurationResponse, ProductConfigurationResponse>(response.Content);
                logger.Debug($"Successfully parsed product {responseObject.Product} from NAMS JSON response.");
                return responseObject.Product;
            }
            catch (JsonException e)
            {
                // JSON errors get their own log line here; this clause has to stay before the
                // general catch, since C# rejects a catch made unreachable by an earlier one. Both
                // paths wrap with ToNamsClientException.
                logger.Error($"Error occured when serializing or deserializing product configuration {e}");
                throw e.ToNamsClientException();
            }
            catch (Exception e)
            {
                logger.Error($"Exception occured in GetProductConfiguration {e}");
                throw e.ToNamsClientException();
            }
        }

        /// <summary>
        /// Unlike the other operations, failures inside the try, including gateway and mapping
        /// errors, are logged and reported as false rather than thrown.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> ReportParameterChanges(List<Parameter> parameters, Product product)
        {
            logger.Debug($"Report parameter changes for product '{product}'");

            try
            {
                var reportParameterChangesRequest = new ReportParameterChangesRequest(this.deviceIdReader.GetDeviceId())
                {
                    Product = product,
                    Parameters = parameters,
                    RepairOrderNumber = string.Empty
                };
                PingAccessResponse response = await pingAccessGateway.PostAsync(new PingAccessRequest(NamsPath + "/ReportParameterChanges", SerializeRequest<ReportParameterChangesRequest, GDSP.NAMS.Contract.ReportParameterChanges.ReportParameterChangesRequest>(reportParameterChangesRequest)));
                var reportResult = DeserializeResponse<GDSP.NAMS.Contract.ReportParameterChanges.ReportParameterChangesResponse, ReportParameterChangesResponse>(response.Content);
                logger.Debug("Successfully sent parameter change report");
                // True only if every entry committed its changes. An empty list gives true because
                // All holds vacuously; a null list throws, which the catch turns into false.
                return reportResult.ReportParameterResponse.All(x => x.ResponseResult.ChangesCommitted);
            }
            catch(Exception ex)
            {
                logger.Error($"Exception occurred in ReportParameterChanges. Details: {ex}");
                return false;
            }
        }

        public async System.Threading.Tasks.Task<OrderSoftwareResponse> OrderSoftware(Operation operation, Product product,
            List<Node> nodes, string jobId)
        {
            // Checked outside the try, so a blank or whitespace-only jobId reaches the caller as
            // ArgumentNullException, not wrapped by ToNamsClientException.
            if (string.IsNullOrWhiteSpace(jobId)) throw new ArgumentNullException(nameof(jobId));

            logger.Debug($"Order software for {product} and operation {operation}");

            try
            {
                // The caller's jobId becomes Requester.JobId here instead of a generated GUID.
                var orderSoftwareRequest = new OrderSoftwareRequest(this.deviceIdReader.GetDeviceId(), jobId)
                {
                    Operation = operation,
                    Product = product,
                    RequestedNodes = nodes,
                    RepairOrderNumber = string.Empty
                };
                PingAccessResponse response = await pingAccessGateway.PostAsync(new PingAccessRequest(NamsPath + "/OrderSoftware", SerializeRequest<OrderSoftwareRequest, GDSP.NAMS.Contract.OrderSoftware.OrderSoftwareRequest>(orderSoftwareRequest)));
                logger.Debug("Successfully ordered software.");
                return DeserializeResponse<GDSP.NAMS.Contract.OrderSoftware.OrderSoftwareResponse, OrderSoftwareResponse>(response.Content);
            }
            catch(Exception ex)
            {
                logger.Error($"Exception occurred in OrderSoftware. Details {ex}");
                throw ex.ToNamsClientException();
            }
        }

        /// <summary>
        /// The reply body is ignored; this method signals failure only by throwing.
        /// </summary>
        public async System.Threading.Tasks.Task ReportProgrammingChanges(ProgrammingStatus status, Product product,
            List<Node> reportedNodes)
        {
            // Runs before the try so null arguments surface unwrapped; reportedNodes is not
            // checked.
            CheckParameters(status, product);

            logger.Debug($"Report programming changes {status}");

            try
            {
                // status.JobId becomes the request's job id; a null JobId makes the request base
                // generate a new GUID.
                var reportProgrammingChangesRequest = new ReportProgrammingChangesRequest(this.deviceIdReader.GetDeviceId(), status.JobId)
                {
                    Status = status,
                    Product = product,
                    ReportedNodes = reportedNodes
                };
                await pingAccessGateway.PostAsync(new PingAccessRequest(NamsPath + "/ReportProgrammingChanges", SerializeRequest<ReportProgrammingChangesRequest, GDSP.NAMS.Contract.ReportProgrammingChanges.ReportProgrammingChangesRequest>(reportProgrammingChangesRequest)));
                logger.Debug("Successfully reported programming changes.");
            }
            catch (Exception e)
            {
                logger.Error($"Unable to report programming changes for operation {status}. Details: {e}");
                throw e.ToNamsClientException();
            }
        }

        /// <summary>
        /// Throws on a null status or product; status has to be non-null anyway because its JobId
        /// is read right after.
        /// </summary>
        private void CheckParameters(ProgrammingStatus status, Product product)
        {
            if (status == null) throw new ArgumentNullException(nameof(status));
            if (product is null) throw new ArgumentNullException(nameof(product));
        }

        public async System.Threading.Tasks.Task<GetAvailableCampaignsResponse> GetAvailableCampaigns(Product product, UpdateFilter updateFilter)
        {
            logger.Debug($"Get available campaigns for {product} with filter {updateFilter}");

            try
            {
                // The filter is sent as its ToString text, and the request goes to the
                // GetAvailableUpdates operation, whose AvailableUpdates contract maps to
                // GetAvailableCampaignsResponse.
                var getAvailableCampaignsRequest = new GetAvailableCampaignsRequest(this.deviceIdReader.GetDeviceId())
                {
                    Product = product,
                    UpdateFilter = updateFilter.ToString()
                };
                PingAccessResponse response = await pingAccessGateway.PostAsync(new PingAccessRequest(NamsPath + "/GetAvailableUpdates", SerializeRequest<GetAvailableCampaignsRequest, GDSP.NAMS.Contract.AvailableUpdates.AvailableUpdatesRequest>(getAvailableCampaignsRequest)));
                logger.Debug("Successfully received available campaigns.");
                return DeserializeResponse<GDSP.NAMS.Contract.AvailableUpdates.AvailableUpdatesResponse, GetAvailableCampaignsResponse>(response.Content);
            }
            catch (Exception ex)
            {
                logger.Error($"Exception occurred in GetAvailableCampaigns. Details {ex}");
                throw ex.ToNamsClientException();
            }
        }
        /// <summary>
        /// Type arguments run client then server: the client object is mapped to TServerContract
        /// and that result is serialized. Only mapping failures are chunk-logged here; the bare
        /// rethrow keeps the original exception and stack for the callers' catch blocks.
        /// </summary>
        private string SerializeRequest<TClientContract, TServerContract>(TClientContract mapFrom)
        {
            try
            {
                return JsonConvert.SerializeObject(mapper.Map<TServerContract>(mapFrom));
            }
            catch (AutoMapperMappingException e)
            {
                SplitErrorMessageAndLog(e, 10000);
                throw;
            }
        }

        /// <summary>
        /// Type arguments run in the opposite order to SerializeRequest: JSON is read into
        /// TServerContract, then mapped to TClientContract. JSON parse errors are not caught here
        /// and pass straight to the caller's handlers.
        /// </summary>
        private TClientContract DeserializeResponse<TServerContract, TClientContract>(string jsonResponse)
        {
            try
            {
                return mapper.Map<TClientContract>(JsonConvert.DeserializeObject<TServerContract>(jsonResponse));
            }
            catch (AutoMapperMappingException e)
            {
                SplitErrorMessageAndLog(e, 10000);
                throw;
            }
        }

        /// <summary>
        /// Logs the full exception text, which includes inner exceptions and stack traces, as
        /// consecutive pieces between start and end markers instead of one very long entry.
        /// </summary>
        private void SplitErrorMessageAndLog(Exception exception, int length)
        {
            var toSplit = exception.ToString();
            var msgs = SplitByLength(toSplit, length);
            logger.Error("Start of logs from AutoMapperMapException");
            foreach (var msg in msgs)
            {
                logger.Error(msg);
            }
            logger.Error("End of logs from AutoMapperMapException");
        }

        /// <summary>
        /// Lazily yields consecutive pieces of at most maxLength characters, the last taking the
        /// remainder. Example: 25,000 characters with maxLength 10,000 give pieces of 10,000,
        /// 10,000 and 5,000. An empty string yields nothing; maxLength must be positive or the loop
        /// never advances.
        /// </summary>
        private IEnumerable<string> SplitByLength(string str, int maxLength)
        {
            for (int index = 0; index < str.Length; index += maxLength)
            {
                yield return str.Substring(index, Math.Min(maxLength, str.Length - index));
            }
        }
    }
}
