/*
 * Sends product history reports for one product to remote services through the gateway, each call
 * building a request object, serializing it to JSON and posting it. Initialize posts to the report
 * service and reads a sessionId from the JSON reply; Finalize and the report methods take a
 * session id along with the product. Five of the seven calls also carry the device id, read fresh
 * from the reader on each call, while the two fault methods post to a separate session service
 * path with an extra header taken from the request. Apart from argument checks, every failure is
 * logged as an error and rethrown wrapped in ProductHistoryClientException. No state is kept
 * between calls beyond the injected dependencies.
 */
namespace Torronix.Apis.ProductHistory
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Domain.Faults;
    using Domain.Products;
    using Exceptions;
    using Logging;
    using Newtonsoft.Json.Linq;
    using Requests;
    using Security;
    using ServicesGateway;

    /// <summary>
    /// All three fields are set once in the constructor; each public method checks its arguments
    /// before its try block, so ArgumentNullException reaches the caller as is rather than wrapped
    /// in ProductHistoryClientException.
    /// </summary>
    internal class ProductHistoryClient : IProductHistoryClient
    {
        /// <summary>
        /// Base path of the report service; Initialize, Finalize and the three report methods
        /// append their own segment, so for example Initialize posts to
        /// map/producthistory/api/Report/Initialize.
        /// </summary>
        private const string ProductHistoryServicePath = "map/producthistory/api/Report";
        /// <summary>
        /// Used as is, with no appended segment, by both fault methods; the action string handed to
        /// FaultRequest, not the path, tells readout apart from clear.
        /// </summary>
        private const string CommonSessionServicePath = "common-session/provider";

        private readonly IPingAccessGateway pingAccessGateway;
        private readonly ILog logger;
        private readonly IDeviceIdReader deviceIdReader;

        /// <summary>
        /// Rejects each null dependency at construction, so no later call can reach a null field.
        /// </summary>
        internal ProductHistoryClient(IPingAccessGateway pingAccessGateway, ILog logger, IDeviceIdReader deviceIdReader)
        {
            if (pingAccessGateway == null)
            {
                throw new ArgumentNullException(nameof(pingAccessGateway));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (deviceIdReader == null)
            {
                throw new ArgumentNullException(nameof(deviceIdReader));
            }

            this.pingAccessGateway = pingAccessGateway;
            this.logger = logger;
            this.deviceIdReader = deviceIdReader;
        }

        public async Task<string> Initialize(Product product)
        {
            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            // Request building, the device id read, the post and the reply parsing all sit inside
            // the try, so a failure in any of them is logged and rethrown wrapped instead of
            // escaping raw.
            try
            {
                this.logger.Debug($"Initialize product history session for product {product}");

                // The device id is read on every call rather than cached, so each request carries
                // whatever the reader returns at that moment.
                var request = new InitializeRequest(product, this.deviceIdReader.GetDeviceId());
                var response = await this.pingAccessGateway.PostAsync(
                    new PingAccessRequest(ProductHistoryServicePath + "/Initialize", request.ToJson()));

                // Parses the reply body as a JSON object and reads its sessionId property; a body
                // that is not a JSON object, or one without that property, makes this line throw,
                // and the catch wraps it like a failed post.
                var sessionId = JObject.Parse(response.Content)["sessionId"].ToObject<string>();

                this.logger.Debug($"Product history session successfully initialized for product {product}. SessionId = {sessionId}");

                return sessionId;
            }
            catch (Exception ex)
            {
                // Logs the full exception text, then rethrows with the original kept as inner
                // exception, so callers see a single exception type for any failure after
                // validation.
                this.logger.Error($"Unable to initialize product history session for product {product}. Details: {ex}");
                throw new ProductHistoryClientException($"Unable to initialize a product history session for product {product}. See inner exception for more details.", ex);
            }
        }

        public async Task Finalize(string sessionId, Product product)
        {
            // An empty string is rejected the same way as null, both as ArgumentNullException.
            if (String.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Finalize product history session for product {product} and sessionId {sessionId}");

                var request = new FinalizeRequest(sessionId, product, this.deviceIdReader.GetDeviceId());
                // The reply is not inspected, so success here means only that PostAsync completed
                // without throwing.
                await this.pingAccessGateway.PostAsync(
                    new PingAccessRequest(ProductHistoryServicePath + "/Finalize", request.ToJson()));

                this.logger.Debug($"Product history session {sessionId} {product} successfully finalized");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to finalize product history session for product {product} and sessionId {sessionId}. Details: {ex}");
                throw new ProductHistoryClientException($"Unable to finalize product history session for product {product} and sessionId {sessionId}. See inner exception for details.", ex);
            }
        }

        /// <summary>
        /// Follows the same validate, build, post and log steps as Finalize, with the programming
        /// details added to the request and the ParameterProgramming segment appended to the report
        /// path.
        /// </summary>
        public async Task ParameterProgramming(ParameterProgramming parameterProgramming, string sessionId, Product product)
        {
            if (parameterProgramming == null)
            {
                throw new ArgumentNullException(nameof(parameterProgramming));
            }

            if (String.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Report parameter programming {parameterProgramming} for product {product} and sessionId {sessionId}");

                // The request bundles the programming details, session id, product and current
                // device id, and is serialized by its own ToJson.
                var request = new ParameterProgrammingRequest(parameterProgramming, sessionId, product, this.deviceIdReader.GetDeviceId());
                await this.pingAccessGateway.PostAsync(
                    new PingAccessRequest(ProductHistoryServicePath + "/ParameterProgramming", request.ToJson()));

                this.logger.Debug("Report parameter programming successfully sent.");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to send parameter programming report {parameterProgramming} for product {product} and sessionId {sessionId}. Details: {ex}");
                throw new ProductHistoryClientException($"Unable to send parameter programming report {parameterProgramming} for product {product} and sessionId {sessionId}. See inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Same shape as ParameterProgramming, posting the download details to the SoftwareDownload
        /// segment of the report path.
        /// </summary>
        public async Task SoftwareDownload(SoftwareDownload softwareDownload, string sessionId, Product product)
        {
            if (softwareDownload == null)
            {
                throw new ArgumentNullException(nameof(softwareDownload));
            }

            if (String.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Report SWDL {softwareDownload} for product {product} and sessionId {sessionId}");

                // Built in the same argument order as the other report requests: details first,
                // then session id, product and device id.
                var request = new SoftwareDownloadRequest(softwareDownload, sessionId, product, this.deviceIdReader.GetDeviceId());
                await this.pingAccessGateway.PostAsync(
                    new PingAccessRequest(ProductHistoryServicePath + "/SoftwareDownload", request.ToJson()));

                this.logger.Debug("Report SWDL successfully sent.");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to send SWDL report {softwareDownload} for product {product} and sessionId {sessionId}. Details: {ex}");
                throw new ProductHistoryClientException($"Unable to send SWDL report {softwareDownload} for product {product} and sessionId {sessionId}. See inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Reports a routine execution to the Routine segment of the report path; as with the other
        /// report methods, the reply is discarded.
        /// </summary>
        public async Task Routine(RoutineExecution routineExecution, string sessionId, Product product)
        {
            if (routineExecution == null)
            {
                throw new ArgumentNullException(nameof(routineExecution));
            }

            if (sessionId == null)
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Report Routine {routineExecution} for product {product} and sessionId {sessionId}");

                // The request carries the same four parts as the other report requests, with the
                // routine execution as its details.
                var routineRequest = new RoutineRequest(routineExecution, sessionId, product, this.deviceIdReader.GetDeviceId());
                await this.pingAccessGateway.PostAsync(
                    new PingAccessRequest(ProductHistoryServicePath + "/Routine", routineRequest.ToJson()));

                this.logger.Debug("Report Routine successfully sent");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to send Routine report {routineExecution} for product {product} and sessionId {sessionId}. Details {ex}");
                throw new ProductHistoryClientException($"Unable to send Routine report {routineExecution} for product {product} and sessionId {sessionId}. See inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Unlike the report methods, posts to the common session path and sends no device id; the
        /// extra header comes from the request object and goes to PostAsync alongside the JSON
        /// body.
        /// </summary>
        public async Task FaultsReadout(List<Fault> faults, string sessionId, Product product)
        {
            if (faults == null)
            {
                throw new ArgumentNullException(nameof(faults));
            }

            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Report faults for product {product} and sessionId {sessionId}");

                // The action string readout is what separates this request from the one
                // FaultsClear builds for the same path.
                var request = new FaultRequest(faults, sessionId, product, "readout");
                var httpRequest = new PingAccessRequest(CommonSessionServicePath, request.ToJson());

                // Both body and header come from the same request object, so they always describe
                // the same faults, session and product.
                await this.pingAccessGateway.PostAsync(httpRequest, request.GetAdditionalHeader());

                this.logger.Debug("Report faults successfully sent.");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to report faults for product {product} and sessionId {sessionId}. Details: {ex}");
                throw new ProductHistoryClientException($"Unable to report faults for product {product} and sessionId {sessionId}. See inner exception for more details.", ex);
            }
        }

        /// <summary>
        /// Reports cleared faults for the given node ids, reusing FaultRequest with the clear
        /// action and the same path and header handling as FaultsReadout.
        /// </summary>
        public async Task FaultsClear(string sessionId, Product product, List<NodeId> nodeIds)
        {
            if (string.IsNullOrEmpty(sessionId))
            {
                throw new ArgumentNullException(nameof(sessionId));
            }

            if (product == null)
            {
                throw new ArgumentNullException(nameof(product));
            }

            try
            {
                this.logger.Debug($"Report faults for product {product} and sessionId {sessionId}");

                // Here FaultRequest takes node ids rather than fault objects, so the clear report
                // names which nodes were cleared, not the individual faults.
                var request = new FaultRequest(nodeIds, sessionId, product, "clear");
                var httpRequest = new PingAccessRequest(CommonSessionServicePath, request.ToJson());

                // As in FaultsReadout, the header is taken from the request and passed separately
                // from the serialized body.
                await this.pingAccessGateway.PostAsync(httpRequest, request.GetAdditionalHeader());

                this.logger.Debug("Report clear Dtcs successfully sent.");
            }
            catch (Exception ex)
            {
                this.logger.Error($"Unable to report clear faults for product {product} and sessionId {sessionId}. Details: {ex}");
                // Wrapped the same way as the other methods, keeping the original exception as
                // inner exception for diagnosis.
                throw new ProductHistoryClientException($"Unable to report clear faults for product {product} and sessionId {sessionId}. See inner exception for more details.", ex);
            }
        }
    }
}
