/*
 * Builds every library service of one environment once, in the private constructor, and hands them
 * out as read-only properties through IServiceFactory. Each address, key and id passes through
 * Setting, so a non-empty environment variable overrides the built-in value. Order matters in the
 * constructor: the sign-in config feeds the Authenticator, which the gateway and product-services
 * factories both take, and the file repository must exist before the downloader that receives it.
 * GetActivityScheduler and GetParametersAsync reuse the one gateway built here.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Authentication;
using Torronix.Apis.ClientServices;
using Torronix.Apis.ClientServices.Factory;
using Newtonsoft.Json;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Workflows;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common;
using Torronix.Apis.ProductCommunication.Adapter.Common.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.Security;
using Torronix.Apis.Security.Jwt;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Factory;
using Torronix.Apis.VciService;
using Torronix.Apis.VciService.Interfaces;
using Torronix.Apis.VciService.SlpParser;

namespace BeldaRen.Factory
{
    /// <summary>
    /// Builds the library services of one environment. Each address and key is read from an
    /// environment variable when it is set; otherwise the built-in value is used.
    /// </summary>
    public class ServiceFactory : IServiceFactory
    {
        /// <summary>
        /// Built once in the constructor and shared by PingAccessGateway, GetActivityScheduler and
        /// GetParametersAsync.
        /// </summary>
        private readonly IPingAccessGateway pingAccessGateway;

        /// <summary>
        /// Private, so instances come only through Create, with every service built before the
        /// object is returned.
        /// </summary>
        private ServiceFactory(Env env, IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILog log)
        {
            Log = log;
            // The enum's name, e.g. Env.Prod gives "Prod".
            Environment = env.ToString();
            PingFederateConfig = new PingFederateConfig(
                Setting("BELDAREN_PINGFEDERATE_CLIENT_ID", "beldaren"),
                Setting("BELDAREN_PINGFEDERATE_CLIENT_SECRET", string.Empty),
                Setting("BELDAREN_PINGFEDERATE_REDIRECT_URI", "beldaren://oauth2redirect"),
                Setting("BELDAREN_PINGFEDERATE_URL", "https://pingfederate.example"));
            // Kept only as a local: it goes to the gateway and product-services factories and is
            // not exposed.
            var pingAccessConfig = new PingAccessConfig(
                Setting("BELDAREN_PINGACCESS_URL", "https://pingaccess.example"),
                Setting("BELDAREN_PINGACCESS_API_KEY", null));

            // Must come before the two factories below, which both take this Authenticator.
            Authenticator = new Authenticator(PingFederateConfig, new PingFederateTokenEndpoint(PingFederateConfig, log), jwtStorage, new PingFederateJwtDecoder(log), log);
            pingAccessGateway = new ServicesGatewayFactory(Authenticator, log, pingAccessConfig).CreatePingAccessGateway();

            // One factory creates both product services, so they share its authenticator, gateway
            // config and device-id reader.
            var productServicesFactory = new ProductServicesFactory(Authenticator, log, pingAccessConfig, deviceIdReader);
            ProductService = productServicesFactory.CreateProductServices();
            ProductHistoryService = productServicesFactory.CreateProductHistoryService();

            VciDeviceFinder = new VciDeviceFinder(new SlpParser(), log);

            // One instance is exposed as FileRepository and also handed to the downloader below.
            FileRepository = new FileStorage();
            // Falls back to the library's production server constant when BELDAREN_FIDO_URL is
            // unset or empty.
            FileDownloader = new FileDownloader(FileRepository, new FidoClient(Setting("BELDAREN_FIDO_URL", FidoServerUrl.PROD), log), log);

            Account = new Account(Setting("BELDAREN_ACCOUNT_ID", "XW000002"));
        }

        public static IServiceFactory Create(Env env, IJwtStorage jwtStorage, IDeviceIdReader deviceIdReader, ILog log)
        {
            return new ServiceFactory(env, jwtStorage, deviceIdReader, log);
        }

        public ILog Log { get; }

        public Authenticator Authenticator { get; }

        public IProductServices ProductService { get; }

        public IProductHistoryService ProductHistoryService { get; }

        public IVciDeviceFinder VciDeviceFinder { get; }

        public IPingFederateConfig PingFederateConfig { get; }

        public string Environment { get; }

        public IFileDownloader FileDownloader { get; }

        public IFileRepository FileRepository { get; }

        public Account Account { get; }

        public IPingAccessGateway PingAccessGateway => pingAccessGateway;

        public Task<IActivityScheduler> GetActivityScheduler(string ipAddress)
        {
            // The dongle is reserved over TLS; the gateway relays its authentication.
            var deviceMetadata = new Vocom2DongleDeviceMetadata(ipAddress, "VocomII Variant 3 With J1939", "VocomIIV3WithJ1939", AuthenticationMethod.Ssl);
            // A new scheduler factory and adapter factory are made on every call; only the gateway
            // is shared between calls.
            return new ActivitySchedulerFactory(Log).CreateActivityScheduler(new Vocom2DongleAdapterFactory(deviceMetadata), pingAccessGateway);
        }

        public async Task<RegisteredParameters> GetParametersAsync(string productionNumber, FaultCode fault, IEnumerable<string> parameterIds, ReadOptions clearOptions,
            CancellationToken token, ReadOptions detailOptions, DeliveryDetails delivery, ReadOptions registrationOptions, int maxCount, string scope)
        {
            // The anonymous object's property names become the JSON keys; the fault is sent as its
            // id only, and the three option sets are merged with a bitwise OR, so a flag set in
            // any of them is sent.
            var query = new { productionNumber, faultCode = fault.FaultCodeId, parameterIds, options = clearOptions | detailOptions | registrationOptions, delivery, maxCount, scope };
            // The token goes to the post so the caller can cancel the request.
            var response = await pingAccessGateway.PostAsync(new PingAccessRequest("product-parameters", JsonConvert.SerializeObject(query)), token);
            return JsonConvert.DeserializeObject<RegisteredParameters>(response.Content);
        }

        /// <summary>
        /// E.g. a variable that is unset or set to "" gives defaultValue; one set to "abc" gives
        /// "abc".
        /// </summary>
        private static string Setting(string name, string defaultValue)
        {
            var value = System.Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
