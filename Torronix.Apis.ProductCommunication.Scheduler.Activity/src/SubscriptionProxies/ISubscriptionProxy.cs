using System;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies
{
    /// <summary>
    /// The stream of responses of one request, as the caller of the scheduler sees it.
    /// </summary>
    internal interface ISubscriptionProxy : IObservable<IResponse>
    {
    }
}
