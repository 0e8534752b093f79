/*
 * Creates activity schedulers: it initialises the connection adapters from the adapter factory and
 * gateway, waits for the product communication adapter holders to be created, then wires an
 * executor from a tree factory, agent controller and agent builder. Every scheduler this factory
 * creates receives the same response subject held by the factory.
 */
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Builders;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ServicesGateway;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Factories
{
    public sealed class ActivitySchedulerFactory : IActivitySchedulerFactory
    {
        private readonly ISubject<IResponse> subject;
        private readonly ILog log;

        /// <summary>
        /// Creates one Subject for the factory's lifetime and then stores the log.
        /// </summary>
        public ActivitySchedulerFactory(ILog log) : this(new Subject<IResponse>())
        {
            this.log = log;
        }

        internal ActivitySchedulerFactory(ISubject<IResponse> subject)
        {
            this.subject = subject;
        }

        public async Task<IActivityScheduler> CreateActivityScheduler(
            IAdapterFactory adapterFactory,
            IPingAccessGateway gateway)
        {
            log.Trace("Entering");
            log.Trace($"[{LoggingRules.RequestStart}] ActivityScheduler");

            var connectionAdapterInitializer = new ConnectionAdapterInitializer(adapterFactory, gateway, log);
            var activityScheduler = await this.CreateActivityScheduler(connectionAdapterInitializer);

            log.Trace($"[{LoggingRules.RequestEnd}] ActivityScheduler");
            log.Trace("Leaving");
            return activityScheduler;
        }

        /// <summary>
        /// Holder creation is awaited before the tree factory receives communicationFactory, so the
        /// holders are ready before any activity tree is built.
        /// </summary>
        internal async Task<IActivityScheduler> CreateActivityScheduler(IConnectionAdapterInitializer connectionAdapterInitializer)
        {
            var communicationFactory = new CommunicationFactory(log);
            await communicationFactory.CreateProductCommunicationAdapterHolders(connectionAdapterInitializer);

            var activityExecutor = new ActivityExecutor(log, new ActivityTreeFactory(log, communicationFactory), new ActivityAgentController(log, false, 1), new ActivityAgentBuilder(log));

            // this.subject is shared, so all schedulers from one factory publish to and read from
            // the same subject.
            return new ActivityScheduler(activityExecutor, this.subject, log);
        }
    }
}
