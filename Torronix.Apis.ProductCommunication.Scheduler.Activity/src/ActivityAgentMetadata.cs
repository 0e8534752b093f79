/*
 * Holds per-agent settings for identity, timing, scheduler, cancellation and retry count, with
 * defaults that GetActivityAgentMetadata can override from a request.
 */
using System;
using System.Threading;
using System.Reactive.Concurrency;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity
{
    internal sealed class ActivityAgentMetadata
    {
        public Guid Identifier { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Captured in local time when the instance is created.
        /// </summary>
        public DateTime CreationTime { get; } = DateTime.Now;

        public DateTime CompletionTime { get; set; }

        public bool ExlusiveExecutionAccessRequired { get; set; } = true;

        public DataStreamMetadata DataStreamMetadata { get; set; } = new DataStreamMetadata(DataStreamOption.Request);

        public IScheduler Scheduler { get; set; } = System.Reactive.Concurrency.Scheduler.Default;

        public Protocols Protocols { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();

        public int NumberOfRetriesPerExecutionFailure { get; set; }

        /// <summary>
        /// A default token keeps the source created at construction; any other token gets a linked
        /// source, so cancelling the caller's token also cancels this one. A null scheduler keeps
        /// Scheduler.Default, while the identifier is always replaced by the request's.
        /// </summary>
        internal void GetActivityAgentMetadata(CancellationToken cancelToken, IScheduler scheduler, Guid requestIdentifier)
        {
            if (! cancelToken.Equals(default))
            {
                CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
            }

            if (scheduler != null)
            {
                Scheduler = scheduler;
            }

            Identifier = requestIdentifier;
        }
    }
}
