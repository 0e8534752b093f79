using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BeldaRen.Authentication;
using Torronix.Apis.ClientServices;
using Torronix.Apis.Configuration;
using Torronix.Apis.Domain.Workflows;
using Torronix.Apis.Fido;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ServicesGateway;
using Torronix.Apis.VciService.Interfaces;

namespace BeldaRen.Factory
{
    /// <summary>
    /// The services of one environment that the pages share: log, sign-in, product data and
    /// history, dongle discovery and file download.
    /// </summary>
    public interface IServiceFactory
    {
        ILog Log { get; }
        Authenticator Authenticator { get; }
        IProductServices ProductService { get; }
        IProductHistoryService ProductHistoryService { get; }
        IVciDeviceFinder VciDeviceFinder { get; }
        IPingFederateConfig PingFederateConfig { get; }
        string Environment { get; }
        IFileDownloader FileDownloader { get; }
        IFileRepository FileRepository { get; }
        Account Account { get; }

        /// <summary>
        /// The gateway to the maker's services that the library clients of this environment call.
        /// </summary>
        IPingAccessGateway PingAccessGateway { get; }

        /// <summary>
        /// Connects to the dongle at ipAddress and returns the scheduler that talks to the vehicle
        /// through it.
        /// </summary>
        Task<IActivityScheduler> GetActivityScheduler(string ipAddress);

        /// <summary>
        /// Asks the gateway for the registered values of the named parameters of a fault on a
        /// product of the given production number.
        /// </summary>
        Task<RegisteredParameters> GetParametersAsync(string productionNumber, FaultCode fault, IEnumerable<string> parameterIds, ReadOptions clearOptions,
            CancellationToken token, ReadOptions detailOptions, DeliveryDetails delivery, ReadOptions registrationOptions, int maxCount, string scope);
    }
}
