/*
 * Builds a single-builder sequence that generates bus traffic for a set duration on the DoipJ1939
 * protocol, reporting progress through the request's progress status.
 */
using System.Collections.Generic;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    internal sealed class TrafficRequest : RequestBase, IBuildersSequence
    {
        private int Duration { get; }

        /// <summary>
        /// With this constructor Duration keeps its default of 0.
        /// </summary>
        internal TrafficRequest(ProgressStatus progressStatus, System.Guid id) : base(progressStatus, id)
        {
        }

        internal TrafficRequest(int duration, System.Guid id) : this(new ProgressStatus(), id)
        {
            this.Duration = duration;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            var sequence = new List<IBuildable<IAdapter>>();

            if (communicationHolder.Protocol == Domain.Products.Protocols.DoipJ1939)
            {
                // The request's own RequestProgressStatus is handed to the adapter, so progress it
                // reports shows up on this request.
                var builder = communicationHolder.ProtocolAdapterFactory.TrafficAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithDuration(Duration)
                    .WithProgress(RequestProgressStatus);

                sequence.Add((IBuildable<IAdapter>)builder);
            }

            // Always one sequence; on protocols other than DoipJ1939 it is empty.
            return new List<List<IBuildable<IAdapter>>> { sequence };
        }
    }
}
