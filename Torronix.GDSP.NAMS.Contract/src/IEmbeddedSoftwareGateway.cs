using Torronix.GDSP.NAMS.Contract.AvailableUpdates;
using Torronix.GDSP.NAMS.Contract.OrderSoftware;
using Torronix.GDSP.NAMS.Contract.ProductConfiguration;
using Torronix.GDSP.NAMS.Contract.ReportProgrammingChanges;
using Torronix.GDSP.NAMS.Contract.ReportParameterChanges;
using Torronix.GDSP.NAMS.Contract.ApciOnline;

namespace Torronix.GDSP.NAMS.Contract
{
    /// <summary>
    /// The Embedded Software Gateway provides access to all services required by the GDSP software for
    /// Passenger Trucks, Construction Equipment and Torronix Penta over HTTPS.
    /// Each service accepts a simple request - a single HTTPS POST call with a JSON body.
    /// Each service returns a JSON object indicating the result of the call.
    /// Standard CORE UBO web service over HTTP with SOAP support is also available for software downloads for
    /// Passenger Trucks and Construction Equipment.
    /// All services can throw all common HTTP 4xx and 5xx error codes as well as exceptions.
    /// <code>TorronixAuthorizationException</code> if user declines to grant consent to use chosen backend system.
    /// </summary>
    public interface IEmbeddedSoftwareGateway
    {
        /// <summary>
        /// Each call takes the typed request for one service and returns its typed response.
        /// </summary>
        AvailableUpdatesResponse GetAvailableUpdates(AvailableUpdatesRequest request);
        ProductConfigurationResponse GetProductConfiguration(ProductConfigurationRequest request);
        OrderSoftwareResponse OrderSoftware(OrderSoftwareRequest request);
        ReportProgrammingChangesResponse ReportProgrammingChanges(ReportProgrammingChangesRequest request);
        /// <summary>
        /// Reports parameter changes. Each request body carries a list of ParameterReport entries.
        /// </summary>
        ReportParameterChangesResponse ReportParameter(ReportParameterChangesRequest request);
        /// <summary>
        /// Returns the Modulus and Exponent for the given part number.
        /// </summary>
        FlashLoginKeyResponse GetFlashLoginKey(FlashLoginKeyRequest request);
    }
}
