/*
 * Builds the product and product-history services over one shared ping-access gateway. The
 * constructor checks all four dependencies and passes the authentication service, logger and
 * ping-access config to a ServicesGatewayFactory. It keeps only the gateway that factory returns,
 * plus the logger and the device id reader. Each Create call then wraps a fresh client around that
 * gateway and hands it, with the logger, to the matching service, so every service from one
 * factory instance uses the same gateway.
 */
using Torronix.Apis.Configuration;
using Torronix.Apis.Security;
using Torronix.Apis.Logging;
using Torronix.Apis.Nams;
using Torronix.Apis.ProductHistory;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.ServicesGateway.Factory;

namespace Torronix.Apis.ClientServices.Factory
{
    public class ProductServicesFactory : IProductServicesFactory
    {
        private readonly ILog logger;
        private readonly IPingAccessGateway pingAccessGateway;
        private readonly IDeviceIdReader deviceIdReader;

        public ProductServicesFactory(IAuthenticationService authenticationService,
            ILog logger,
            IPingAccessConfig pingAccessConfig,
            IDeviceIdReader deviceIdReader)
        {
            // The authentication service and ping-access config are checked but never stored; they
            // are used only to build the gateway below.
            if(authenticationService == null) { throw new System.ArgumentNullException(nameof(authenticationService)); }
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            if(pingAccessConfig == null) { throw new System.ArgumentNullException(nameof(pingAccessConfig)); }
            this.deviceIdReader = deviceIdReader ?? throw new System.ArgumentNullException(nameof(deviceIdReader));

            // The gateway is created once, in the constructor, so any exception from gateway
            // creation is thrown when the factory is built rather than on a later Create call.
            ServicesGatewayFactory factory = new ServicesGatewayFactory(authenticationService, logger, pingAccessConfig);
            this.pingAccessGateway = factory.CreatePingAccessGateway();
        }

        public IProductServices CreateProductServices()
        {
            // A new NamsClient and ProductServices pair is built on every call; only the gateway,
            // logger and device id reader are shared between them.
            return new ProductServices(new NamsClient(pingAccessGateway, logger, deviceIdReader), logger);
        }

        public IProductHistoryService CreateProductHistoryService()
        {
            return new ProductHistoryService(new ProductHistoryClient(pingAccessGateway, logger, deviceIdReader), logger);
        }
    }
}
