using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    /// <summary>
    /// A request that the activity scheduler executes. Its responses carry the request's
    /// identifier and correlation id.
    /// </summary>
    public interface IRequest : IIdentifiable
    {
        /// <summary>
        /// Gets the proxy through which the responses of the agent that runs this request reach
        /// the caller.
        /// </summary>
        /// <param name="activityAgent">The agent that runs this request.</param>
        internal ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent);
    }
}
