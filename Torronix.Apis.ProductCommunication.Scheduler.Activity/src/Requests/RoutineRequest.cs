/*
 * Builds the adapter sequence that runs one routine, given by a code and an input value, on one
 * node. A step is built only for ISO 15765, and on any other protocol the single returned sequence
 * is empty. The cancellation source passed in is handed unchanged to the routine executor builder.
 * The base subscription proxy is used, because this class does not override GetSubscriptionProxy.
 */
namespace Torronix.Apis.ProductCommunication.Scheduler.Activity.Requests
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Adapter.Common.Interfaces;
    using Adapter.Common.Interfaces.VehicleAdapter;
    using Domain.Parameters.Values;
    using Domain.Products;
    using Infrastructure.Messages.Common;
    using Interfaces;
    using Logging;
    using SubscriptionProxies;

    internal sealed class RoutineRequest : RequestBase, IBuildersSequence
    {
        /// <summary>
        /// The routine code is required, and the constructor throws ArgumentNullException when it
        /// is null.
        /// </summary>
        private readonly string routineCode;

        private readonly IValue routineInput;

        private readonly Node node;

        private readonly string partnerId;

        private readonly CancellationTokenSource stopObservable;

        internal RoutineRequest(
            string routineCode,
            IValue routineInput,
            Node node,
            Guid id,
            string parnterId,
            ILog log,
            CancellationTokenSource stopObservable)
            : base(new ProgressStatus(), id, log)
        {
            // Only routineCode and node are checked for null. routineInput, the partner id and
            // stopObservable are stored as given, even when null.
            this.routineCode = routineCode ?? throw new ArgumentNullException(nameof(routineCode));
            this.node = node ?? throw new ArgumentNullException(nameof(node));
            this.routineInput = routineInput;
            this.partnerId = parnterId;
            this.stopObservable = stopObservable;
            this.Log = log;
        }

        public IEnumerable<IEnumerable<IBuildable<IAdapter>>> GetBuildersSequences(
            ICommunicationHolder communicationHolder)
        {
            this.Log.Trace("Entering");
            var builderSequence = new List<IBuildable<IAdapter>>();

            try
            {
                // On any protocol other than ISO 15765 nothing is added, so the caller receives one
                // empty sequence rather than an exception.
                if (communicationHolder.Protocol == Protocols.Iso15765)
                {
                    this.Log.Trace(
                        $"Building activity sequence for protocol:{communicationHolder.Protocol}");

                    // The executor carries the request's own Identifier and CorrelationId, along
                    // with the node, the input, the partner id and the cancellation source.
                    var routineExecutionRequest = (IAdapterBuilderBase)communicationHolder
                        .ProtocolAdapterFactory
                        .RoutineExecutorAdapterBuilder(communicationHolder.ApciFactoryRequests)
                        .WithRoutineCode(this.routineCode)
                        .WithRoutineInput(this.routineInput)
                        .WithStopObservable(this.stopObservable)
                        .WithNode(this.node)
                        .WithPartnerId(this.partnerId)
                        .WithIdentifiers(this.Identifier, this.CorrelationId);

                    builderSequence.Add(routineExecutionRequest);
                }
            }
            catch (Exception exception)
            {
                this.Log.Trace(exception.Message);
                throw;
            }

            this.Log.Trace("Leaving");
            // The builder is not given a progress sub-status, so RequestProgressStatus gets no
            // children from this sequence.
            return new List<List<IBuildable<IAdapter>>>
                       {
                           builderSequence
                       };
        }
    }
}
