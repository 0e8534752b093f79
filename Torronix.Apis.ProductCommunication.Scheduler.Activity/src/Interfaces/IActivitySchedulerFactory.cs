using System.Threading.Tasks;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ServicesGateway;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces
{
    /// <summary>
    /// Creates activity schedulers.
    /// </summary>
    public interface IActivitySchedulerFactory
    {
        /// <summary>
        /// Creates an activity scheduler that talks to the product through the communication
        /// interface of the adapter factory.
        /// </summary>
        /// <param name="adapterFactory">The factory of the communication interface adapter.</param>
        /// <param name="gateway">The gateway used for authentication.</param>
        /// <returns>The activity scheduler.</returns>
        Task<IActivityScheduler> CreateActivityScheduler(IAdapterFactory adapterFactory, IPingAccessGateway gateway);
    }
}
