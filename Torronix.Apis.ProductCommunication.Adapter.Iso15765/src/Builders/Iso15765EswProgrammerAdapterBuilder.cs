/*
 * Builds an Iso15765EswProgrammerAdapter for one Tea2 Plus node from values gathered by chained
 * setters: the node, a map of named content streams, a programming specification XML string and an
 * optional error gate. The setters for transferable parameters, low-speed override and
 * parameter-reader subscription keep nothing and return the builder unchanged. Build stops on any
 * error the gate already holds, then registers a new response subject with the gate. It asks the
 * APCI factory for an online data source and a software download request, creates the adapter and
 * subscribes the subject to it. If any of these steps throws, the subject is faulted with the
 * exception before it is rethrown.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;

using Torronix.ApciPlus.Architecture;
using Torronix.ApciPlus.Architecture.Results;
using Torronix.Apis.Domain.Parameters;
using Torronix.Apis.Domain.Products;
using Torronix.Apis.Logging;
using Torronix.Apis.ProductCommunication.Adapter.Common.Exceptions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Extensions;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces;
using Torronix.Apis.ProductCommunication.Adapter.Common.Interfaces.VehicleAdapter;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Common;
using Torronix.Apis.ProductCommunication.Infrastructure.Messages.Interfaces;
namespace Torronix.Apis.ProductCommunication.Adapter.Iso15765.Builders
{
    /// <summary>
    /// Provides a fluent interface to build <see cref="Iso15765EswProgrammerAdapter"/>
    /// instances.
    /// </summary>
    internal class Iso15765EswProgrammerAdapterBuilder :
        AdapterBuilderBase,
        IEswProgrammerAdapterBuilder
    {
        /// <summary>
        /// Passed to the download request and the adapter in Build, and set only through WithNode,
        /// so WithNode has to run before Build.
        /// </summary>
        private Node node = null;
        /// <summary>
        /// Starts as an empty dictionary, so Build still passes a map when AddStreamReferences is
        /// never called.
        /// </summary>
        IDictionary<string, Stream> streamReferences = new Dictionary<string, Stream>();
        string programmingSpecificationXml;
        /// <summary>
        /// Optional; when it is null, Build skips both the pre-check and the subject registration.
        /// </summary>
        IErrorGate errorGate;

        internal Iso15765EswProgrammerAdapterBuilder(IApciFactoryRequests apciFactoryRequest):base(apciFactoryRequest) { }

        /// <summary>
        /// This function sets the Node to program.
        /// </summary>
        /// <param name="node">Set the node</param>
        public IEswProgrammerAdapterBuilder WithNode(Node node)
        {
            // A null node throws before the Tea2 Plus check is reached.
            this.node = node ?? throw new System.ArgumentNullException(nameof(node));
            if (!node.IsTea2PlusNode)
            {
                throw new WrongTypeOfNodeException("A tea2 node is receive instead of Tea2 Plus");
            }
            return this;
        }

        /// <summary>
        /// Sets the stream references used for reprogramming 
        /// </summary>
        public IEswProgrammerAdapterBuilder AddStreamReferences(Dictionary<string, Stream> contentReferences)
        {
            // Replaces the whole map rather than merging into it, and keeps the caller's
            // dictionary instance, not a copy.
            streamReferences = contentReferences;
            return this;
        }
        public IEswProgrammerAdapterBuilder AddTransferableParameters(IEnumerable<Parameter> transferableParameters)
        {
            // no needed for as it will read from the node itself.
            return this;
        }

        public IEswProgrammerAdapterBuilder SetShouldOverrideToLowSpeedProgramming(bool shouldOverrideToLowSpeedProgramming)
        {
            // Not used for TEA2Plus.
            return this;
        }

        public IEswProgrammerAdapterBuilder WithParameterReaderAPCISubscription(Subject<IParameterResults> apciSubject)
        {
            return this;
        }

        public IEswProgrammerAdapterBuilder WithErrorGate(IErrorGate errorGate)
        {
            this.errorGate = errorGate;
            return this;
        }

        public IEswProgrammerAdapterBuilder WithProgrammingSpecificationXml(string programmingSpecificationXml)
        {
            this.programmingSpecificationXml = programmingSpecificationXml;
            return this;
        }
        /// <summary>
        /// Returns an instance of <see cref="IAdapter"/>
        /// </summary>
        public override IAdapter Build()
        {
            Log.Trace("Entering");

            // An error recorded earlier aborts the build before any data source, request or
            // subject is created.
            if (errorGate != null && errorGate.HasError)
            {
                throw errorGate.Exception;
            }

            // A new subject is created on each Build call, so each adapter reports through its own
            // subject.
            var subject = new Subject<IResponse>();
            errorGate?.AddSubject(subject);

            try
            {
                var dataSource = ApciFactoryRequests.CreateOnlineDataSource();

                // The factory result is cast to the ISO 15765 download interface; if it has
                // another type, the InvalidCastException goes through the catch below like any
                // other failure.
                var request = (Iso15765.Extensions.IIso15765SoftwareDownload)ApciFactoryRequests.CreateSoftwareDownload(
                                        node,
                                        Fingerprint,
                                        streamReferences,
                                        dataSource, null, null);

                // Subject, Identifier, CorrelationID, Progress and Fingerprint come from the base
                // builder.
                var adapter = new Iso15765EswProgrammerAdapter(
                    Subject,
                    ApciFactoryRequests.Log,
                    node,
                    request,
                    programmingSpecificationXml,
                    Identifier,
                    CorrelationID,
                    Progress);

                adapter.Subscribe(subject);

                Log.Trace("Leaving");

                return adapter;
            }
            catch (System.Exception e)
            {
                // Faults the subject first, so anything listening on it receives the failure as
                // well as the caller.
                subject.OnError(e);
                throw;
            }
        }
    }
}
