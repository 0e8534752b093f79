/*
 * Holds state shared by every request: the identifiers, creation time, priority, logger and a
 * progress tree with one child per builder. Subclasses build their builder lists and call
 * AddProgressToAllBuilders so that each adapter reports into RequestProgressStatus.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using Adapter.Common.Interfaces.VehicleAdapter;
    using Infrastructure.Messages.Common;
    using Interfaces;
    using Logging;
    using SubscriptionProxies;
    using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;

    internal abstract class RequestBase : IRequest
    {
        /// <summary>
        /// Set once when the object is constructed, from local time.
        /// </summary>
        public DateTime CreationTime { get; } = DateTime.Now;

        protected RequestBase(ProgressStatus progressStatus, Guid id)
        {
            this.RequestProgressStatus = progressStatus;
            this.Identifier = id;
            // Identifier and CorrelationId start equal. CorrelationId has a public setter, so it
            // can be changed later while Identifier stays the same.
            this.CorrelationId = id;
        }

        protected RequestBase(ProgressStatus progressStatus, Guid id, ILog log)
            : this(progressStatus, id)
        {
            this.RequestProgressStatus = progressStatus;
            this.Identifier = id;
            this.CorrelationId = id;
            this.Log = log;
        }

        public ILog Log { get; protected set; }

        public Guid CorrelationId { get; set; }

        public ProgressStatus RequestProgressStatus { get; set; }

        public Guid Identifier { get; protected set; }

        /// <summary>
        /// The property defaults to 0 unless a subclass assigns it.
        /// </summary>
        public int Priority { get; protected set; }

        /// <summary>
        /// A subclass that doesn't override this method gets a plain SubscriptionProxy over the
        /// agent, with no progress merging.
        /// </summary>
        public virtual ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            return new SubscriptionProxy(activityAgent);
        }

        /// <summary>
        /// Each adapter builder gets its own new ProgressStatus, which is also registered as a
        /// child of RequestProgressStatus. Entries that aren't IAdapterBuilderBase are skipped.
        /// Calling this twice on the same list registers a second set of children.
        /// </summary>
        public void AddProgressToAllBuilders(List<IBuildable<IAdapter>> builderSequence)
        {
            foreach (var builder in builderSequence)
            {
                if (builder is IAdapterBuilderBase adapterBuilder)
                {
                    var progressStatus = new ProgressStatus();
                    this.RequestProgressStatus.AddSubStatus(progressStatus);
                    adapterBuilder.WithProgress(progressStatus);
                }
            }
        }
    }
}
