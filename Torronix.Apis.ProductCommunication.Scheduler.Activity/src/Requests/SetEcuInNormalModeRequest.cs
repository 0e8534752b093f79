/*
 * Builds a single-builder sequence that returns one node's control unit to normal mode on the
 * DoipJ1939 protocol; any other protocol gets one empty sequence.
 */
using System.Collections.Generic;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    internal sealed class SetEcuInNormalModeRequest : RequestBase, IBuildersSequence
    {
        private Node Node { get; }

        /// <summary>
        /// Leaves Node unset; only the node-taking constructor below assigns it.
        /// </summary>
        internal SetEcuInNormalModeRequest(ProgressStatus progressStatus, System.Guid id)
            : base(progressStatus, id)
        {
        }

        internal SetEcuInNormalModeRequest(Node node, System.Guid id)
            : this(new ProgressStatus(), id)
        {
            Node = node;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            var builderSequences = new List<IBuildable<IAdapter>>();

            // On other protocols no builder is added, yet the result still wraps one empty
            // sequence rather than returning no sequences.
            if (communicationHolder.Protocol == Protocols.DoipJ1939)
            {
                var builder = communicationHolder.ProtocolAdapterFactory.SetEcuInNormalModeAdapterBuilder(
                    communicationHolder.ApciFactoryRequests)
                        .WithNode(this.Node);

                builderSequences.Add((IBuildable<IAdapter>)builder);
            }

            // Always exactly one sequence, holding zero or one builder.
            return new List<List<IBuildable<IAdapter>>>() { builderSequences };
        }
    }
}
