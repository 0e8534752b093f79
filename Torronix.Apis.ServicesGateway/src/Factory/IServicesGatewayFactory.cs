namespace Torronix.Apis.ServicesGateway.Factory
{
    /// <summary>
    /// The factory to create gateways
    /// </summary>
    public interface IServicesGatewayFactory
    {
        /// <summary>
        /// Gets an instance of the <see cref="IPingAccessGateway"/> interface implementation
        /// </summary>
        /// <returns>An instance of the <see cref="IPingAccessGateway"/> interface implementation</returns>
        IPingAccessGateway CreatePingAccessGateway();
    }
}
