using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common.Properties;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.Interfaces;
using Torronix.Apis.ProductCommunication.Scheduler.Activity.SubscriptionProxies;
using Torronix.ApciPlus.Architecture.Results;
using IParameterReaderApciSubscription = System.Reactive.Subjects.ISubject<Torronix.ApciPlus.Architecture.Results.IParameterResults>;

namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    /// <summary>
    /// Creates a NodeParameterWriterRequest instance encapsulating all the data for the request and 
    /// provides methods for getting the builder sequences for getting the vehicle responses and subscription proxy
    /// This class is internal and cannot be accessed from outside of this assembly
    /// </summary>
    internal sealed class NodeParameterWriterRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// Nodes active on the vehicle including its associated parameters
        /// </summary>
        public Dictionary<Node, List<Parameter>> NodesWithParameters { get; }

        /// <summary>
        /// UserName for partner logging
        /// </summary>
        public string PartnerId { get; }

        /// <summary>
        /// Constructor instantiates a NodeParameterWriterRequest object with the nodes, nodeparameter                    
        /// With this NodeParameterWriterRequest instance, builder sequences and subscription proxies are created
        /// </summary>
        /// <param name="nodes">Nodes active on the vehicle including its associated parameters</param>
        /// <param name="id">Unique identifier for the activity</param>
        /// <param name="partnerId">UserName for partner logging</param>
        /// <param name="progressStatus">current progress status </param>
        /// <param name="log">logger for logging</param>
        internal NodeParameterWriterRequest(Dictionary<Node, List<Parameter>> nodes, string partnerId, Guid id, ProgressStatus progressStatus, ILog log)
            : base(progressStatus, id)
        {
            PartnerId = partnerId;
            NodesWithParameters = nodes;
            // Identifier and CorrelationId start equal to the activity id; the correlation id
            // links every builder's responses to this request.
            Identifier = id;
            CorrelationId = id;
            Log = log;
        }

        /// <summary>
        /// Gets the Builders for this Request
        /// </summary>
        /// <param name="communicationHolder">holds the Protocol adapter</param>   
        /// <returns>Builders for this Request</returns>
        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(ICommunicationHolder communicationHolder)
        {
            Log.Trace("Entering");
            var builders = new List<IBuildable<IAdapter>>();
            var nodeReaderSubject = new Subject<IResponse>();

            try
            {
                Log.Trace($"Building activity sequence for protocol:    {communicationHolder.Protocol}");
                // Reads which control units are reachable; its responses go to the node reader
                // subject, which the readers and the writer observe.
                var nodeReaderBuilder = communicationHolder.ProtocolAdapterFactory
                    .NodeReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithProperties(new NodePropertyMetadata(NodeProperties.EcuAvailabilities))
                    .WithSubscriber(nodeReaderSubject)
                    .WithCache(communicationHolder.Cache)
                    .WithIdentifiers(id: Guid.NewGuid(), correlationId: CorrelationId);

                builders.Add(nodeReaderBuilder);
                var parameterReaderApciSubscriptions = new List<IParameterReaderApciSubscription>();

                // One parameter reader per node, each with its own subject; all of them share the
                // single node reader subject as observer.
                foreach (var nodeWithParameters in NodesWithParameters)
                {
                    try
                    {
                        var parameterReaderSubject = new Subject<IParameterResults>();

                        var parameterReaderBuilder = communicationHolder.ProtocolAdapterFactory
                            .ParameterReaderAdapterBuilder(communicationHolder.ApciFactoryRequests)
                            .WithNode(nodeWithParameters.Key.NodeId)
                            .WithFilters(nodeWithParameters.Value.Select(p => p.ParameterCode).ToList())
                            .WithObserver(nodeReaderSubject)
                            .WithAPCISubscription(parameterReaderSubject)
                            .WithProperties(new ParameterReaderPropertyMetadata(ParameterProperties.Value))
                            .WithPartnerId(PartnerId)
                            .WithIdentifiers(id: Guid.NewGuid(), correlationId: CorrelationId);

                        // The subscription is collected only after the builder chain succeeds,
                        // keeping the subscription list and the reader builders in step.
                        parameterReaderApciSubscriptions.Add(parameterReaderSubject);
                        builders.Add(parameterReaderBuilder);

                        Log.Trace($"Parameter reader request for node {nodeWithParameters.Key} added in parameter update request");
                    }
                    catch (WrongTypeOfNodeException ex)
                    {
                        Log.Trace(ex.Message);
                    }
                }

                // The writer is built last, after the node reader and every parameter reader, and
                // is handed all reader subscriptions plus the node reader subject, so it can
                // combine availability and current values before writing.
                var writerBuilder = communicationHolder.ProtocolAdapterFactory
                    .ParameterWriterAdapterBuilder(communicationHolder.ApciFactoryRequests)
                    .WithParameterReaderAPCISubscriptions(parameterReaderApciSubscriptions)
                    .WithNodeReaderObserver(nodeReaderSubject)
                    .WithFilterForNodes(NodesWithParameters)
                    .WithPartnerId(PartnerId)
                    .WithIdentifiers(id: Identifier, correlationId: CorrelationId);

                builders.Add(writerBuilder);

                Log.Trace("TransferableParameterWriter request is created");
            }
            catch (NotImplementedException)
            {
                return new List<List<IBuildable<IAdapter>>>();
            }

            // Progress is attached only after every builder is in the list, so builders added
            // later would not be tracked.
            AddProgressToAllBuilders(builders);

            Log.Trace("Leaving");

            // All builders form one sequence in the order added: node reader, then parameter
            // readers, then the writer.
            return new List<List<IBuildable<IAdapter>>>()
            {
                builders
            };
        }

        /// <summary>
        /// Gets the SubscriptionProxy for this Request from Merger.
        /// Merge Response with Apci Response by correlationId
        /// </summary>
        /// <param name="activityAgent">Activity Agent Status</param>
        /// <returns> CompositeMerger</returns>
        public override ISubscriptionProxy GetSubscriptionProxy(IActivityAgent activityAgent)
        {
            // The progress merger and the proxy to the activity agent receive the same responses,
            // so progress updates and forwarding to the calling activity happen together.
            var progressMerger = new ProgressMerger(RequestProgressStatus, CorrelationId);
            var subscriptionProxy = new SubscriptionProxy(activityAgent);

            return new CompositeMerger(new List<ISubscriptionProxy>()
            {
                progressMerger,
                subscriptionProxy
            });
        }
    }
}
