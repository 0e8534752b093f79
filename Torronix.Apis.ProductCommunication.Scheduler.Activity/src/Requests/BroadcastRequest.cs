/*
 * Represents a request to broadcast to a set of nodes with an enabled flag, and turns it into the
 * adapter builders the scheduler runs. GetBuildersSequences returns one sequence. That sequence
 * holds a single broadcast builder when the holder's protocol is SAEJ1587, and is empty otherwise.
 * The builder gets this request's nodes, its flag and the base class's RequestProgressStatus, so
 * progress is reported through that status.
 */
using Torronix.Apis.Domain.Products;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using System;
using System.Collections.Generic;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    internal sealed class BroadcastRequest : RequestBase, IBuildersSequence
    {
        private List<Node> Nodes { get; }
        private bool Enabled { get; }

        /// <summary>
        /// Used alone, this constructor leaves Nodes null and Enabled false.
        /// </summary>
        internal BroadcastRequest(ProgressStatus progressStatus, Guid id) : base(progressStatus, id)
        {
        }

        /// <summary>
        /// Chains to the other constructor with a fresh ProgressStatus before storing the nodes and
        /// the flag.
        /// </summary>
        internal BroadcastRequest(List<Node> nodes, bool enabled, Guid id) : this(new ProgressStatus(), id)
        {
            Nodes = nodes;
            Enabled = enabled;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            var builders = new List<IBuildable<IAdapter>>();

            // For any other protocol no builder is added, so the scheduler receives one empty
            // sequence.
            if (communicationHolder.Protocol == Protocols.SAEJ1587)
            {
                var j1587Builder = (IBuildable<IAdapter>)communicationHolder.ProtocolAdapterFactory
                    .BroadcastAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithNodes(Nodes)
                    .WithEnabled(Enabled)
                    .WithProgress(RequestProgressStatus);

                builders.Add(j1587Builder);
            }


            // The outer list always holds exactly one inner list, even when that list is empty.
            return new List<List<IBuildable<IAdapter>>>
            {
                builders
            };
        }
    }
}
