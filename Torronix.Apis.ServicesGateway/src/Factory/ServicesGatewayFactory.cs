using System;
using Torronix.Apis.Configuration;
using Torronix.Apis.Logging;
using Torronix.Apis.Security;

namespace Torronix.Apis.ServicesGateway.Factory
{
    /// <summary>
    /// The services gateway factory
    /// </summary>
    public class ServicesGatewayFactory : IServicesGatewayFactory
    {
        /// <summary>
        /// One HttpGateway is shared by every gateway this factory creates.
        /// </summary>
        private readonly IHttpGateway httpGateway;
        private readonly IAuthenticationService authenticationService;
        private readonly ILog logger;
        private readonly IPingAccessConfig pingAccessConfig;

        /// <summary>
        /// Creates an instance of the ServicesGatewayFactory class
        /// </summary>
        /// <param name="authenticationService">The customer authentication service implementation</param>
        /// <param name="logger">Logger implementation</param>
        /// <param name="pingAccessConfig">PingAccess configuration</param>
        public ServicesGatewayFactory(IAuthenticationService authenticationService, ILog logger, IPingAccessConfig pingAccessConfig)
        {
            // Each dependency is checked here so a bad argument fails at construction instead of
            // at gateway creation.
            this.authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.pingAccessConfig = pingAccessConfig ?? throw new ArgumentNullException(nameof(pingAccessConfig));

            // No timeout is set, so HttpClient's default applies.
            httpGateway = new HttpGateway();
        }

        /// <summary>
        /// Creates an instance of the ServicesGatewayFactory class
        /// </summary>
        /// <param name="authenticationService">The customer authentication service implementation</param>
        /// <param name="logger">Logger implementation</param>
        /// <param name="pingAccessConfig">PingAccess configuration</param>
        /// <param name="pingAccessTimeout">Timeout to be used when making calls to PingAccess</param>
        public ServicesGatewayFactory(IAuthenticationService authenticationService, ILog logger, IPingAccessConfig pingAccessConfig, TimeSpan pingAccessTimeout) : this(authenticationService, logger, pingAccessConfig)
        {
            // Runs after the chained constructor and replaces the gateway it built with one that
            // uses the given timeout.
            httpGateway = new HttpGateway(pingAccessTimeout);
        }

        /// <summary>
        /// Gets an instance of the IPingAccessGateway implementation
        /// </summary>
        /// <returns>An instance of the IPingAccessGateway implementation</returns>
        public IPingAccessGateway CreatePingAccessGateway()
        {
            // Each call returns a new gateway with its own semaphore, so refresh is serialised
            // only within one gateway instance.
            return new PingAccessGateway(pingAccessConfig, httpGateway, authenticationService, logger);
        }
    }
}
